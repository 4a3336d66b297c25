using System.Globalization;
using Avalonia.Data.Converters;

namespace ConfigurationEditor.Infrastructure.Details.Converters;

/// <summary>
/// True, если значение задано: не null и не пустая строка.
/// </summary>
public class NullToBoolConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is string text ? !string.IsNullOrEmpty(text) : value is not null;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
