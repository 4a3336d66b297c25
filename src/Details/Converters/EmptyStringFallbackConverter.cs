using System.Globalization;
using Avalonia.Data.Converters;
using ConfigurationEditor.Infrastructure.Properties;

namespace ConfigurationEditor.Infrastructure.Details.Converters;

/// <summary>
/// Пустое значение показывается заменяющим текстом.
/// </summary>
public class EmptyStringFallbackConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => string.IsNullOrWhiteSpace(value?.ToString()) ? Resources.FallbackForEmptyValue : value;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
