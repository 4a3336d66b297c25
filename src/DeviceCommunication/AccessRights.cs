namespace ConfigurationEditor.DeviceCommunication;

/// <summary>
/// Права доступа к параметру или каталогу параметров.
/// </summary>
public enum AccessRights
{
    NoAccess,
    Read,
    Write,
    ReadWrite,
    Hidden,
    Unavailable
}
