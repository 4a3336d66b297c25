/*
 * Formats a device duration string for display, delegating parsing to DeviceTimeSpanConverter and
 * printing days only when there is at least one whole day; conversion runs one way only.
 */
using System.Globalization;
using Avalonia.Data.Converters;
using ConfigurationEditor.Infrastructure.Details.Helpers;

using ConfigurationEditor.Infrastructure.Properties;

namespace ConfigurationEditor.Infrastructure.Details.Converters;

    /// <summary>
    /// Конвертер для отображения строкового TimeSpan.
    /// Если дни > 0: "N дн.  HH:mm:ss"
    /// Если дни == 0: "HH:mm:ss"
    /// </summary>
    public sealed class TimeSpanDisplayConverter : IValueConverter
    {
        public static readonly TimeSpanDisplayConverter Instance = new();

        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is not string raw || string.IsNullOrWhiteSpace(raw))
                return Resources.FallbackForEmptyValue;

            var parsed = DeviceTimeSpanConverter.Instance.Convert(raw, typeof(TimeSpan?), null,
                CultureInfo.InvariantCulture) as TimeSpan?;

            // Text that DeviceTimeSpanConverter cannot parse gets the same fallback as blank
            // input.
            if (!parsed.HasValue)
                return Resources.FallbackForEmptyValue;

            var days = (int)parsed.Value.TotalDays;

            // Example: "2.03:04:05" gives "2 дн.  03:04:05", with two spaces before the time,
            // while "03:04:05" has zero days and prints unchanged; fractions of a second never
            // appear.
            return days > 0
                ? $"{days} дн.  {parsed.Value.Hours:D2}:{parsed.Value.Minutes:D2}:{parsed.Value.Seconds:D2}"
                : $"{parsed.Value.Hours:D2}:{parsed.Value.Minutes:D2}:{parsed.Value.Seconds:D2}";
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
