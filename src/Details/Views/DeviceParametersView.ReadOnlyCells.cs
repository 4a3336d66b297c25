/*
 * Builds the read-only cells of the device parameters tree grid. Each template creates a text
 * block or bitmask picker per row, binds it to the row's node by property path and wraps it in a
 * shared border helper. Device-value cells also take their colour from the grid's online flag, so
 * they change colour when that flag changes. Default-value cells have no such binding.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using ConfigurationEditor.Infrastructure.Adapters.ViewModels;
using ConfigurationEditor.Infrastructure.Details.Converters;
using ConfigurationEditor.Infrastructure.Details.UserControls;

namespace ConfigurationEditor.Infrastructure.Details.Views
{
    public partial class DeviceParametersView : UserControl
    {
        /// <summary>
        /// This path is resolved from the nearest TreeDataGrid ancestor, not from the row, so every
        /// device-value cell reads the same flag on the grid's DataContext.
        /// </summary>
        private const string DeviceOnlinePath = "DataContext.Context.IsDeviceOnline";

        /// <summary>
        /// One brush instance is shared by every border built below.
        /// </summary>
        private static readonly IBrush CellBorderBrush = new ImmutableSolidColorBrush(0xFF3D414Bu);

        private static IDataTemplate CreateDateTimeDeviceValueTemplate()
        {
            // Date and duration cells share one builder and differ only in the converter they pass
            // in.
            return new FuncDataTemplate<ParameterNode>((_, _) => CreateDeviceValueCell(DateTimeDisplayConverter.Instance));
        }

        private static IDataTemplate CreateTimeSpanDeviceValueTemplate()
        {
            return new FuncDataTemplate<ParameterNode>((_, _) => CreateDeviceValueCell(TimeSpanDisplayConverter.Instance));
        }

        private static IDataTemplate CreateBitmaskDeviceValueTemplate()
        {
            // This template is typed for UnsignedParameterNode, while the date and duration
            // templates accept any ParameterNode.
            return new FuncDataTemplate<UnsignedParameterNode>((_, _) => CreateBitmaskDeviceValueCell());
        }

        private static IDataTemplate CreateDefaultValueTemplate()
        {
            return new FuncDataTemplate<ParameterNode>((_, _) => CreateDefaultValueCell());
        }

        private static Border CreateCellBorder(Control child)
        {
            var border = new Border
            {
                BorderBrush = CellBorderBrush
            };
            // Thickness is bound per row from the node's CellBorderThickness, while the brush
            // stays the same for all cells.
            border.Bind(Border.BorderThicknessProperty, new Binding("CellBorderThickness"));
            border.Child = child;
            return border;
        }

        private static Control CreateDeviceValueCell(IValueConverter converter)
        {
            var textBlock = new TextBlock();
            textBlock.Classes.Add("parameterValueStyle");
            textBlock.Bind(TextBlock.TextProperty, new Binding("DeviceValue")
            {
                Converter = converter
            });
            // Without the FindAncestor relative source, this path would be looked up on the row
            // node instead of the grid.
            textBlock.Bind(TextBlock.ForegroundProperty, new Binding(DeviceOnlinePath)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(TreeDataGrid) },
                Converter = OnlineParameterColorConverter.Instance
            });
            return CreateCellBorder(textBlock);
        }

        private static Control CreateBitmaskDeviceValueCell()
        {
            var picker = new BitmaskPickerControl();
            picker.Bind(BitmaskPickerControl.PreparedValueProperty, new Binding("DeviceValue"));
            picker.Bind(BitmaskPickerControl.MaxValueProperty, new Binding("MaxValue"));
            picker.Bind(BitmaskPickerControl.SizeBytesProperty, new Binding("SizeBytes"));
            // Turning off editing and hit testing makes the picker display-only, so pointer input
            // goes to the grid row rather than the picker.
            picker.IsEditable = false;
            picker.IsHitTestVisible = false;
            picker.IsDeviceValue = true;
            // This is the same online colour binding as the text cells use, applied to the
            // picker's own foreground property.
            picker.Bind(BitmaskPickerControl.DeviceValueForegroundProperty, new Binding(DeviceOnlinePath)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(TreeDataGrid) },
                Converter = OnlineParameterColorConverter.Instance
            });
            picker.VerticalAlignment = VerticalAlignment.Center;
            return CreateCellBorder(picker);
        }

        private static Control CreateDefaultValueCell()
        {
            var textBlock = new TextBlock();
            textBlock.Classes.Add("parameterValueStyle");
            // A new converter object is created for each cell here, unlike the shared Instance
            // converters used elsewhere.
            textBlock.Bind(TextBlock.TextProperty, new Binding("DefaultValue")
            {
                Converter = new EmptyStringFallbackConverter()
            });
            return CreateCellBorder(textBlock);
        }
    }
}
