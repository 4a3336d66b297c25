// Stand-in for the DHCP server (not this project's code): it lists the machine's real network interfaces,
// keeps the configured address pool and hands addresses to the simulated units that wait for one.
using System.Buffers.Binary;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using ConfigurationEditor.DeviceCommunication.DhcpServer;

namespace DeviceSimulator;

/// <summary>
/// A configured, started server acknowledges an address from its pool (the addresses after its own,
/// in its subnet) to each waiting unit a moment later; from then on the unit answers there.
/// </summary>
public class SimulatedDhcpServer(SimulatedDevices devices) : IDhcpServer
{
    private static readonly TimeSpan RequestDelay = TimeSpan.FromSeconds(1);
    private CancellationTokenSource? _pending;

    public event EventHandler<IPAddress>? IpAcknowledged;

    public bool IsStarted { get; private set; }

    public IEnumerable<NetworkInterface> GetAvailableNetworkInterfaces()
        => NetworkInterface.GetAllNetworkInterfaces().Where(ni => Ipv4(ni) is not null);

    public void Start() => IsStarted = true;

    public void Stop()
    {
        IsStarted = false;
        _pending?.Cancel();
    }

    public DhcpServerProperties? SetConfig(DhcpServerConfig config)
    {
        var properties = config.Device.GetIPProperties();
        var server = config.IpAddress ?? Ipv4(config.Device)!.Address;
        var gateway = properties.GatewayAddresses.Select(g => g.Address).FirstOrDefault(IsIpv4) ?? server;
        var dns = properties.DnsAddresses.FirstOrDefault(IsIpv4) ?? config.DnsServers.FirstOrDefault() ?? gateway;

        _pending?.Cancel();
        _pending = new CancellationTokenSource();
        _ = AcknowledgeWaitingUnits(server, config.SubnetMask, _pending.Token);
        return new DhcpServerProperties(server.ToString(), gateway.ToString(), dns.ToString());
    }

    private async Task AcknowledgeWaitingUnits(IPAddress server, IPAddress mask, CancellationToken ct)
    {
        await Task.Delay(RequestDelay, ct);
        var serverNumber = ToNumber(server);
        var maskNumber = ToNumber(mask);
        var next = serverNumber;
        foreach (var unit in devices.Units.Where(u => u.WaitsForAddress))
        {
            do next++;
            while (devices.Units.Any(u => u.Address == ToAddress(next).ToString()));

            if (ct.IsCancellationRequested || (next & maskNumber) != (serverNumber & maskNumber))
                return;

            unit.Address = ToAddress(next).ToString();
            IpAcknowledged?.Invoke(this, ToAddress(next));
        }
    }

    private static UnicastIPAddressInformation? Ipv4(NetworkInterface ni)
        => ni.GetIPProperties().UnicastAddresses.FirstOrDefault(a => IsIpv4(a.Address));

    private static bool IsIpv4(IPAddress address) => address.AddressFamily == AddressFamily.InterNetwork;

    private static uint ToNumber(IPAddress address) => BinaryPrimitives.ReadUInt32BigEndian(address.GetAddressBytes());

    private static IPAddress ToAddress(uint number)
    {
        var bytes = new byte[4];
        BinaryPrimitives.WriteUInt32BigEndian(bytes, number);
        return new IPAddress(bytes);
    }
}
