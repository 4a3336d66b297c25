/*
 * Turns a device timestamp string into display text. Parsing is delegated to
 * DeviceDateTimeConverter with the invariant culture, the result is printed as day.month.year,
 * hours:minutes:seconds, and conversion runs one way only.
 */
using System.Globalization;
using Avalonia.Data.Converters;

using ConfigurationEditor.Infrastructure.Properties;

namespace ConfigurationEditor.Infrastructure.Details.Converters;

    /// <summary>
    /// Конвертер для отображения строкового DateTime
    /// в формате "dd.MM.yyyy, HH:mm:ss".
    /// </summary>
    public sealed class DateTimeDisplayConverter : IValueConverter
    {
        public static readonly DateTimeDisplayConverter Instance = new();

        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is not string raw || string.IsNullOrWhiteSpace(raw))
                return Resources.FallbackForEmptyValue;

            var parsed = DeviceDateTimeConverter.Instance.Convert(raw, typeof(DateTime?), null,
                CultureInfo.InvariantCulture) as DateTime?;

            // Non-string, blank and unparseable input all end in the fallback text; ToString uses
            // the current culture, so its time separator replaces each ':' in the pattern.
            return parsed.HasValue
                ? parsed.Value.ToString("dd.MM.yyyy, HH:mm:ss")
                : Resources.FallbackForEmptyValue;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
