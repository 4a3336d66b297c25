namespace ConfigurationEditor.Application.Domain;

/// <summary>
/// Итог операции с устройством.
/// </summary>
public enum OperationResult
{
    Success,
    Cancelled,
    Failed
}
