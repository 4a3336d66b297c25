namespace ConfigurationEditor.Application.Services.DeviceOperations;

/// <summary>
/// Операция, которую служба устройства выполняет по очереди с другими.
/// </summary>
public enum DeviceOperationType
{
    ConfigurationLoading,
    Read,
    Write,
    Reboot
}
