/*
 * Draws a fixed 16×16 error mark from three filled paths in the XAML, with no properties or state.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using System.Diagnostics.CodeAnalysis;

namespace ConfigurationEditor.Infrastructure.Details.Views.Icons
{
    public partial class ErrorIcon : Canvas
    {
        public ErrorIcon()
        {
            InitializeComponent();
        }
    }
}
