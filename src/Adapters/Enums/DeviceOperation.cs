namespace ConfigurationEditor.Infrastructure.Adapters.Enums;

/// <summary>
/// Операция, выполняемая с устройством. Имена совпадают с параметрами конвертеров иконок.
/// </summary>
public enum DeviceOperation
{
    None,
    Read,
    Write,
    Reboot,
    FactoryReset,
    LoadConfiguration
}
