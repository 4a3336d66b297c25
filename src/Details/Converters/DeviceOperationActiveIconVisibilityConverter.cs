using System.Globalization;
using Avalonia.Data.Converters;
using ConfigurationEditor.Infrastructure.Adapters.Enums;

namespace ConfigurationEditor.Infrastructure.Details.Converters;

/// <summary>
/// Иконка «операция идёт» видна, пока выполняется названная в параметре операция.
/// </summary>
public class DeviceOperationActiveIconVisibilityConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is DeviceOperation operation && parameter is string operationText
           && Enum.TryParse(operationText, out DeviceOperation operationToCompare) && operation == operationToCompare;

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
