using System.Net;
using System.Net.NetworkInformation;

namespace ConfigurationEditor.DeviceCommunication.DhcpServer;

/// <summary>
/// Настройки DHCP-сервера: адаптер, адрес сервера (null — адрес адаптера), маска подсети и DNS-серверы.
/// </summary>
public class DhcpServerConfig(NetworkInterface device, IPAddress? ipAddress, IPAddress subnetMask, List<IPAddress> dnsServers)
{
    public NetworkInterface Device { get; } = device;

    public IPAddress? IpAddress { get; } = ipAddress;

    public IPAddress SubnetMask { get; } = subnetMask;

    public List<IPAddress> DnsServers { get; } = dnsServers;
}
