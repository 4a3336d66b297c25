namespace ConfigurationEditor.Application.Services;

/// <summary>
/// Проверка значений, введённых пользователем.
/// </summary>
public interface IValidationService
{
    ParameterValidationResult ValidateIpAddress(string value, string fieldName);

    ParameterValidationResult ValidateIntegerValue(string value, int min, int max, string fieldName);

    ParameterValidationResult ValidateSubnetMask(string value, string fieldName);
}
