using Avalonia.Controls;

namespace ConfigurationEditor.Infrastructure.Details.Views;

/// <summary>
/// Назначение IP-адресов устройствам DHCP-сервером и добавление получивших адрес устройств в проект.
/// </summary>
public partial class AssignIpAddressView : UserControl
{
    public AssignIpAddressView()
    {
        InitializeComponent();
    }
}
