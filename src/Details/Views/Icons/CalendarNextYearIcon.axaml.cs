/*
 * Code-behind for a 20×20 canvas with two right-pointing chevrons, 4 units apart.
 */
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace ConfigurationEditor.Infrastructure.Details.Views.Icons;

public partial class CalendarNextYearIcon : Canvas
{
    public CalendarNextYearIcon()
    {
        // Both chevron paths come from the markup.
        InitializeComponent();
    }
}
