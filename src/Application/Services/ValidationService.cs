using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using ConfigurationEditor.Application.Properties;

namespace ConfigurationEditor.Application.Services;

/// <summary>
/// Проверка введённых значений: ошибка называет поле, подсказка говорит, каким должно быть значение.
/// </summary>
public class ValidationService : IValidationService
{
    public ParameterValidationResult ValidateIpAddress(string value, string fieldName)
        => TryParseIpv4(value, out _)
            ? new ParameterValidationResult(true)
            : Failure(fieldName, ValidationMessages.IpAddressFormat);

    public ParameterValidationResult ValidateIntegerValue(string value, int min, int max, string fieldName)
    {
        if (!int.TryParse(value, out var number))
            return Failure(fieldName, ValidationMessages.InvalidFormat);

        return number < min || number > max
            ? Failure(fieldName, string.Format(ValidationMessages.OutOfRange, $"{min}..{max}"))
            : new ParameterValidationResult(true);
    }

    public ParameterValidationResult ValidateSubnetMask(string value, string fieldName)
    {
        if (!TryParseIpv4(value, out var address))
            return Failure(fieldName, ValidationMessages.SubnetMaskFormat);

        // Маска — единицы, за которыми идут только нули: после инверсии это 2^n - 1.
        var inverted = ~BinaryPrimitives.ReadUInt32BigEndian(address.GetAddressBytes());
        return (inverted & (inverted + 1)) == 0
            ? new ParameterValidationResult(true)
            : Failure(fieldName, ValidationMessages.SubnetMaskFormat);
    }

    /// <summary>
    /// Адрес IPv4 ровно из четырёх чисел через точку: IPAddress.TryParse принимает и "10.1".
    /// </summary>
    private static bool TryParseIpv4(string? value, out IPAddress address)
    {
        address = IPAddress.None;
        return value?.Split('.').Length == 4
               && IPAddress.TryParse(value, out address!)
               && address.AddressFamily == AddressFamily.InterNetwork;
    }

    private static ParameterValidationResult Failure(string fieldName, string help)
        => new(false, string.Format(ValidationMessages.InvalidField, fieldName), help);
}
