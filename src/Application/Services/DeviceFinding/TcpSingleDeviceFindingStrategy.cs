/*
 * Probes one IP address and yields each device found there, paired with the configuration service.
 * A cancelled token stops the search before the next yield.
 */
using System.Runtime.CompilerServices;

namespace ConfigurationEditor.Application.Services.DeviceFinding;

/// <summary>
/// Поиск устройства по одному IP-адресу.
/// </summary>
public class TcpSingleDeviceFindingStrategy(IFindDevicesService findDevicesService, IGetDeviceConfigService getDeviceConfigService,
    string ipAddress) : IDeviceFindingStrategy
{
    public async IAsyncEnumerable<FoundDevice> SearchAsync([EnumeratorCancellation] CancellationToken ct)
    {
        foreach (var info in await findDevicesService.FindTcpDeviceAsync(ipAddress, ct))
        {
            ct.ThrowIfCancellationRequested();
            yield return new FoundDevice(info, getDeviceConfigService);
        }
    }
}
