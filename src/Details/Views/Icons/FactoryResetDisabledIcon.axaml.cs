/*
 * Draws a fixed 20×20 disabled factory-reset icon from two filled paths in the XAML, with no
 * state.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using System.Diagnostics.CodeAnalysis;

namespace ConfigurationEditor.Infrastructure.Details.Views.Icons
{
    public partial class FactoryResetDisabledIcon : Canvas
    {
        public FactoryResetDisabledIcon()
        {
            InitializeComponent();
        }
    }
}
