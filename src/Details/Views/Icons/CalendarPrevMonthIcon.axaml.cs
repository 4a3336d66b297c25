/*
 * Code-behind for a 20×20 canvas with one left-pointing chevron.
 */
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace ConfigurationEditor.Infrastructure.Details.Views.Icons;

public partial class CalendarPrevMonthIcon : Canvas
{
    public CalendarPrevMonthIcon()
    {
        // Geometry and colour come only from the markup.
        InitializeComponent();
    }
}
