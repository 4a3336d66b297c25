using System.Net;
using System.Net.NetworkInformation;

namespace ConfigurationEditor.DeviceCommunication.DhcpServer;

/// <summary>
/// DHCP-сервер, раздающий адреса устройствам в сети выбранного сетевого адаптера.
/// </summary>
public interface IDhcpServer
{
    /// <summary>
    /// Устройство получило адрес. Может возникать не в потоке интерфейса.
    /// </summary>
    event EventHandler<IPAddress> IpAcknowledged;

    bool IsStarted { get; }

    IEnumerable<NetworkInterface> GetAvailableNetworkInterfaces();

    void Start();

    void Stop();

    /// <summary>
    /// Применяет настройки и возвращает адрес сервера, шлюз и DNS, с которыми он работает.
    /// </summary>
    DhcpServerProperties? SetConfig(DhcpServerConfig config);
}
