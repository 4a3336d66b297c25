namespace ConfigurationEditor.DeviceCommunication;

/// <summary>
/// Способ подключения к устройству.
/// </summary>
public enum ConnectionType
{
    Usb,
    Tcp,
    Auto
}
