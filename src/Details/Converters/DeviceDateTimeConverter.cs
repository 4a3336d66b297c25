/*
 * Parses device timestamps written as weekday, month name, day, time and year into DateTime, and
 * writes DateTime back in that layout, always with the invariant culture.
 */
using System.Globalization;
using Avalonia.Data.Converters;

namespace ConfigurationEditor.Infrastructure.Details.Converters;

    public sealed class DeviceDateTimeConverter : IValueConverter
    {
        public static readonly DeviceDateTimeConverter Instance = new();

        /// <summary>
        /// The second pattern has two spaces before a day that may be a single digit, which matches
        /// text that pads the day with a space rather than a zero.
        /// </summary>
        private static readonly string[] _parseFormats =
        [
            "ddd MMM dd HH:mm:ss yyyy",
            "ddd MMM  d HH:mm:ss yyyy"
        ];

        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is not string raw || string.IsNullOrWhiteSpace(raw))
                return null;

            foreach (var fmt in _parseFormats)
            {
                if (DateTime.TryParseExact(raw, fmt,
                        CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt))
                    return dt;
            }

            // Any other layout falls back to general invariant parsing; null is returned when that
            // fails too.
            return DateTime.TryParse(raw, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed)
                ? parsed : null;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Always writes the two-digit day form, so space-padded input comes back zero-padded.
            return value is DateTime dt
                ? dt.ToString("ddd MMM dd HH:mm:ss yyyy", CultureInfo.InvariantCulture)
                : null;
        }
    }
