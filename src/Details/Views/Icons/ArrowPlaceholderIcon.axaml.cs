/*
 * Code-behind for a 9×9 canvas holding one right-pointing chevron path.
 */
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Media.Immutable;

namespace ConfigurationEditor.Infrastructure.Details.Views.Icons
{
    public partial class ArrowPlaceholderIcon : Canvas
    {
        public ArrowPlaceholderIcon()
        {
            // Loads the markup, which supplies size, path and fill.
            InitializeComponent();
        }
    }
}
