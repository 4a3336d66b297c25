namespace ConfigurationEditor.Application.Domain;

/// <summary>
/// Состояние подключения устройства проекта к физическому устройству.
/// </summary>
public enum DeviceConnectionState
{
    Idle,
    SearchingForDevice,
    Connected,
    Rebooting,
    Error,
    MultipleFound
}
