using ConfigurationEditor.DeviceCommunication;

namespace ConfigurationEditor.Application.Services.DeviceOfflineInfo;

/// <summary>
/// Каталог устройств, которые можно добавить в проект без подключения.
/// </summary>
public interface IDeviceOfflineInfoService
{
    /// <summary>
    /// Категории → устройства → версии прошивки; null, если каталог не прочитан.
    /// </summary>
    List<DeviceOfflineInfoService.DeviceCategory>? ReadFileInfo();

    /// <summary>
    /// Параметры из файла версии устройства; null, если файл не прочитан.
    /// </summary>
    DeviceParameters? ReadDeviceParameters(string prgFilePath);
}
