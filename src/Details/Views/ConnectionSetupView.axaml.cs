using Avalonia.Controls;

namespace ConfigurationEditor.Infrastructure.Details.Views;

/// <summary>
/// Настройка подключения устройства проекта к физическому устройству: интерфейс, адрес, состояние.
/// </summary>
public partial class ConnectionSetupView : UserControl
{
    public ConnectionSetupView()
    {
        InitializeComponent();
    }
}
