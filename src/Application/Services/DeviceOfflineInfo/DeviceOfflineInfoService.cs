using Avalonia.Media.Imaging;
using ConfigurationEditor.DeviceCommunication;

namespace ConfigurationEditor.Application.Services.DeviceOfflineInfo;

/// <summary>
/// Читает каталог из папок: Категория/Устройство/Версия прошивки/ с файлом параметров *.prg
/// и необязательными image.png, whatsnew.txt и about.txt.
/// </summary>
public class DeviceOfflineInfoService : IDeviceOfflineInfoService
{
    private readonly string _rootDirectory;

    public DeviceOfflineInfoService(string rootDirectory)
    {
        _rootDirectory = rootDirectory;
    }

    public class DeviceCategory
    {
        public string Name { get; set; } = string.Empty;

        public List<DeviceModel> DeviceNames { get; set; } = [];
    }

    public class DeviceModel
    {
        public string Name { get; set; } = string.Empty;

        public List<DeviceInfo> DeviceVersions { get; set; } = [];
    }

    public List<DeviceCategory>? ReadFileInfo()
    {
        try
        {
            return SubDirectories(_rootDirectory).Select(category => new DeviceCategory
            {
                Name = Path.GetFileName(category),
                DeviceNames = SubDirectories(category).Select(device => new DeviceModel
                {
                    Name = Path.GetFileName(device),
                    DeviceVersions = SubDirectories(device)
                        .Select(version => ReadVersion(Path.GetFileName(device), version))
                        .OfType<DeviceInfo>().ToList()
                }).ToList()
            }).ToList();
        }
        catch (Exception)
        {
            return null;
        }
    }

    public DeviceParameters? ReadDeviceParameters(string prgFilePath)
    {
        try
        {
            return DeviceParameters.FromJson(File.ReadAllText(prgFilePath));
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static DeviceInfo? ReadVersion(string deviceName, string versionDirectory)
    {
        var prgFile = Directory.EnumerateFiles(versionDirectory, "*.prg").FirstOrDefault();
        if (prgFile is null)
        {
            return null;
        }

        var image = Path.Combine(versionDirectory, "image.png");
        return new DeviceInfo
        {
            Name = deviceName,
            FirmwareVersion = Path.GetFileName(versionDirectory),
            PrgFilePath = prgFile,
            Algorithm = DeviceParameters.FromJson(File.ReadAllText(prgFile))?.Algorithm ?? new Algorithm(),
            Image = File.Exists(image) ? new Bitmap(image) : null,
            WhatsNew = ReadText(versionDirectory, "whatsnew.txt"),
            AboutDevice = ReadText(versionDirectory, "about.txt")
        };
    }

    private static string? ReadText(string directory, string fileName)
    {
        var path = Path.Combine(directory, fileName);
        return File.Exists(path) ? File.ReadAllText(path) : null;
    }

    private static IEnumerable<string> SubDirectories(string directory)
        => Directory.EnumerateDirectories(directory).Order(StringComparer.Ordinal);
}
