/*
 * Converts between device duration strings and TimeSpan with invariant parsing.
 */
using System.Globalization;
using Avalonia.Data.Converters;

namespace ConfigurationEditor.Infrastructure.Details.Converters;

    public sealed class DeviceTimeSpanConverter : IValueConverter
    {
        public static readonly DeviceTimeSpanConverter Instance = new();

        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is not string raw || string.IsNullOrWhiteSpace(raw))
                return null;

            // Invariant parsing accepts the days.hours:minutes:seconds form that ConvertBack
            // writes; a failed parse gives null.
            return TimeSpan.TryParse(raw, CultureInfo.InvariantCulture, out var ts)
                ? ts
                : null;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Days come from truncating TotalDays and seconds are the last field, so fractions are
            // dropped: 1 day 2 h 3 min 4.5 s becomes "1.02:03:04".
            return value is TimeSpan ts
                ? $"{(int)ts.TotalDays}.{ts.Hours:D2}:{ts.Minutes:D2}:{ts.Seconds:D2}"
                : null;
        }
    }
