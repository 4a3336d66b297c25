using System.Buffers.Binary;
using System.Net;
using System.Runtime.CompilerServices;

namespace ConfigurationEditor.Application.Services.DeviceFinding;

/// <summary>
/// Поиск устройств по диапазону IP-адресов, от начального до конечного включительно.
/// </summary>
public class TcpRangeDeviceFindingStrategy(IFindDevicesService findDevicesService, IGetDeviceConfigService getDeviceConfigService,
    string startIpAddress, string endIpAddress) : IDeviceFindingStrategy
{
    public async IAsyncEnumerable<FoundDevice> SearchAsync([EnumeratorCancellation] CancellationToken ct)
    {
        var start = ToNumber(startIpAddress);
        var end = ToNumber(endIpAddress);
        var bytes = new byte[4];
        for (ulong address = start; address <= end; address++)
        {
            BinaryPrimitives.WriteUInt32BigEndian(bytes, (uint)address);
            var ip = new IPAddress(bytes).ToString();
            foreach (var info in await findDevicesService.FindTcpDeviceAsync(ip, ct))
            {
                // Cancellation is checked before each yield; the probe itself also receives the
                // token.
                ct.ThrowIfCancellationRequested();
                yield return new FoundDevice(info, getDeviceConfigService);
            }
        }
    }

    private static uint ToNumber(string ipAddress)
        => BinaryPrimitives.ReadUInt32BigEndian(IPAddress.Parse(ipAddress).GetAddressBytes());
}
