/*
 * Returns true when the bound device operation is not None and differs from the operation named by
 * the converter parameter.
 */
using System.Globalization;
using Avalonia.Data.Converters;
using ConfigurationEditor.Infrastructure.Adapters.Enums;

namespace ConfigurationEditor.Infrastructure.Details.Converters;

    public class DeviceOperationDisabledIconVisibilityConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is not DeviceOperation operation ||
                parameter is not string operationText ||
                !Enum.TryParse(operationText, out DeviceOperation operationToCompare))
                return false;

            // For a parameter naming operation P: None gives false, P gives false, and any other
            // operation gives true; a non-DeviceOperation value or an unparseable parameter also
            // gives false.
            return operation != DeviceOperation.None && operation != operationToCompare;
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
            throw new NotImplementedException();
    }
