/*
 * Draws a fixed 20×20 expand-parameters icon from a single filled path in the XAML, with no state.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using System.Diagnostics.CodeAnalysis;

namespace ConfigurationEditor.Infrastructure.Details.Views.Icons
{
    public partial class ExpandParametersIcon : Canvas
    {
        public ExpandParametersIcon()
        {
            InitializeComponent();
        }
    }
}
