/*
 * Returns true unless the bound DeviceOperation equals the operation named by the converter
 * parameter and is not None; unparseable input yields false.
 */
using System.Globalization;
using Avalonia.Data.Converters;
using ConfigurationEditor.Infrastructure.Adapters.Enums;

namespace ConfigurationEditor.Infrastructure.Details.Converters;

    public class DeviceOperationIconVisibilityConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is not DeviceOperation operation ||
                parameter is not string operationText ||
                !Enum.TryParse(operationText, out DeviceOperation operationToCompare))
                return false;

            // For parameter P: None gives true, P gives false, and any other operation gives true.
            // Compared with DeviceOperationDisabledIconVisibilityConverter, both return false for
            // P and both return true for other non-None values.
            return operation == DeviceOperation.None || operation != operationToCompare;
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
            throw new NotImplementedException();
    }
