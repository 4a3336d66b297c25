namespace ConfigurationEditor.DeviceCommunication.DhcpServer;

/// <summary>
/// Адрес, шлюз и предпочитаемый DNS, с которыми работает DHCP-сервер.
/// </summary>
public record DhcpServerProperties(string IpAddress, string DefaultGateway, string PreferredDns);
