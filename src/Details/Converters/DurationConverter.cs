/*
 * Parses a duration string of the form days.hh:mm:ss into a TimeSpan and formats a TimeSpan back
 * the same way.
 */
using System.Globalization;
using Avalonia.Data.Converters;

namespace ConfigurationEditor.Infrastructure.Details.Converters;

/// <summary>
/// Конвертер длительности.
/// </summary>
public class DurationConverter : IValueConverter
{
    public static readonly DurationConverter Instance = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is string durationString && !string.IsNullOrEmpty(durationString))
        {
            // The split yields days and time only when there is exactly one dot: "2.03:04:05" is 2
            // days plus 3:04:05. Zero or several dots, or a non-integer first part, fall through
            // to parsing the whole string with the current culture.
            var parts = durationString.Split('.');
            if (parts.Length == 2 && int.TryParse(parts[0], out int days) &&
                TimeSpan.TryParse(parts[1], out TimeSpan timeSpan))
            {
                return TimeSpan.FromDays(days) + timeSpan;
            }

            if (TimeSpan.TryParse(durationString, out TimeSpan ts))
                return ts;
        }

        return null;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is TimeSpan ts)
        {
            // Example: 1.5 days gives days 1 and a remaining time of 12:00:00, so the output is
            // "1.12:00:00".
            int days = (int)ts.TotalDays;
            TimeSpan time = ts - TimeSpan.FromDays(days);
            return $"{days}.{time:hh\\:mm\\:ss}";
        }

        return null;
    }
}
