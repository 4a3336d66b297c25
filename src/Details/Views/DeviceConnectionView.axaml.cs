using Avalonia.Controls;

namespace ConfigurationEditor.Infrastructure.Details.Views;

/// <summary>
/// Поиск устройств по USB, одному IP-адресу или диапазону адресов и их добавление в проект.
/// </summary>
public partial class DeviceConnectionView : UserControl
{
    public DeviceConnectionView()
    {
        InitializeComponent();
    }
}
