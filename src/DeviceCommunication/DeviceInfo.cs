using Avalonia.Media.Imaging;

namespace ConfigurationEditor.DeviceCommunication;

/// <summary>
/// Сведения об устройстве: найденном в сети или взятом из каталога.
/// </summary>
public class DeviceInfo
{
    public string Name { get; set; } = string.Empty;

    public string FactoryNumber { get; set; } = string.Empty;

    public string Id { get; set; } = string.Empty;

    public string IpAddress { get; set; } = string.Empty;

    public string FirmwareVersion { get; set; } = string.Empty;

    public ConnectionType ConnectionType { get; set; }

    public Algorithm Algorithm { get; set; } = new();

    /// <summary>
    /// Файл параметров версии устройства в каталоге.
    /// </summary>
    public string PrgFilePath { get; set; } = string.Empty;

    public Bitmap? Image { get; set; }

    public string? WhatsNew { get; set; }

    public string? AboutDevice { get; set; }

    public DeviceParameters? Parameters { get; set; }

    public string GetFactoryName() => Name;
}
