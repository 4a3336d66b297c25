/*
 * Asks for all USB devices in one call, then yields them one at a time with the configuration
 * service. Cancellation is checked before each yield.
 */
using System.Runtime.CompilerServices;

namespace ConfigurationEditor.Application.Services.DeviceFinding;

/// <summary>
/// Поиск устройств, подключённых к USB-портам компьютера.
/// </summary>
public class UsbDeviceFindingStrategy(IFindDevicesService findDevicesService, IGetDeviceConfigService getDeviceConfigService)
    : IDeviceFindingStrategy
{
    public async IAsyncEnumerable<FoundDevice> SearchAsync([EnumeratorCancellation] CancellationToken ct)
    {
        foreach (var info in await findDevicesService.FindUsbDevicesAsync(ct))
        {
            ct.ThrowIfCancellationRequested();
            yield return new FoundDevice(info, getDeviceConfigService);
        }
    }
}
