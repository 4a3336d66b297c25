namespace ConfigurationEditor.Application.Services;

/// <summary>
/// Результат проверки значения: ошибка и подсказка, как её исправить.
/// </summary>
public record ParameterValidationResult(bool IsSuccess, string? ErrorMessage = null, string? HelpMessage = null);
