/*
 * Code-behind for an Avalonia user control whose layout is defined in XAML.
 */
using Avalonia.Markup.Xaml;
using Avalonia.Controls;

namespace ConfigurationEditor.Infrastructure.Details.Views;

public partial class DeviceInfoView : UserControl
{
    public DeviceInfoView()
    {
        // Loads the paired XAML layout into this control when it is constructed.
        InitializeComponent();
    }
}
