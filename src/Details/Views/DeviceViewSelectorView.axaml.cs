using Avalonia.Controls;

namespace ConfigurationEditor.Infrastructure.Details.Views;

/// <summary>
/// Shows the available device views in a list and the content of the selected one beside it.
/// </summary>
public partial class DeviceViewSelectorView : UserControl
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceViewSelectorView"/> class.
    /// </summary>
    public DeviceViewSelectorView()
    {
        // Loads the markup, including the templates that choose a view for each selected child
        // model.
        InitializeComponent();
    }
}
