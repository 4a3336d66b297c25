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
        /// Walks up to the enclosing TreeDataGrid and reads its context's IsDeviceOnline, so every
        /// device-value cell recolours when the device connects or disconnects, without each row
        /// holding that flag.
        /// </summary>
        private const string DeviceOnlinePath = "$parent[TreeDataGrid].DataContext.Context.IsDeviceOnline";

        /// <summary>
        /// Packed ARGB: the leading 0xFF byte makes the border fully opaque. One immutable brush is
        /// shared by every cell.
        /// </summary>
        private static readonly IBrush CellBorderBrush = new ImmutableSolidColorBrush(0xFF3D414Bu);

        private void OnButtonPointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // Only rows whose DataContext is a ParameterNode issue a request; presses on any other
            // data context are ignored.
            if (sender is Control button && button.DataContext is ParameterNode parameterNode)
            {
                parameterNode.RequestParameter();
            }
        }

        private IDataTemplate CreateDateTimeDeviceValueTemplate()
        {
            // Date and duration cells share one builder and differ only in the converter resource
            // key they pass in.
            return new FuncDataTemplate<ParameterNode>((_, _) => CreateDeviceValueCell("DateTimeDisplayConverter"));
        }

        private IDataTemplate CreateTimeSpanDeviceValueTemplate()
        {
            return new FuncDataTemplate<ParameterNode>((_, _) => CreateDeviceValueCell("TimeSpanDisplayConverter"));
        }

        private IDataTemplate CreateBitmaskDeviceValueTemplate()
        {
            // Typed to UnsignedParameterNode because the picker binds MaxValue and SizeBytes,
            // which the cell expects on that node.
            return new FuncDataTemplate<UnsignedParameterNode>((_, _) => CreateBitmaskDeviceValueCell());
        }

        private IDataTemplate CreateDefaultValueTemplate()
        {
            return new FuncDataTemplate<ParameterNode>((_, _) => CreateDefaultValueCell());
        }

        private Border CreateCellBorder(Control child)
        {
            var border = new Border
            {
                BorderBrush = CellBorderBrush
            };
            // Thickness comes from the row's data, so each node decides which of its edges are
            // drawn.
            border.Bind(Border.BorderThicknessProperty, new Binding("CellBorderThickness"));
            border.Child = child;
            return border;
        }

        private Control CreateDeviceValueCell(string converterKey)
        {
            var textBlock = new TextBlock();
            textBlock.Classes.Add("parameterValueStyle");
            textBlock.Bind(TextBlock.TextProperty, new Binding("DeviceValue")
            {
                Converter = this.FindResource(converterKey) as IValueConverter
            });
            textBlock.Bind(TextBlock.ForegroundProperty, new Binding(DeviceOnlinePath)
            {
                Converter = OnlineParameterColorConverter.Instance
            });
            return CreateCellBorder(textBlock);
        }

        private Control CreateBitmaskDeviceValueCell()
        {
            var picker = new BitmaskPickerControl();
            picker.Bind(BitmaskPickerControl.PreparedValueProperty, new Binding("DeviceValue"));
            picker.Bind(BitmaskPickerControl.MaxValueProperty, new Binding("MaxValue"));
            picker.Bind(BitmaskPickerControl.SizeBytesProperty, new Binding("SizeBytes"));
            // Read-only display: it is neither editable nor hit-testable, so a press passes
            // through to the row beneath.
            picker.IsEditable = false;
            picker.IsHitTestVisible = false;
            picker.IsDeviceValue = true;
            picker.Bind(BitmaskPickerControl.DeviceValueForegroundProperty, new Binding(DeviceOnlinePath)
            {
                Converter = OnlineParameterColorConverter.Instance
            });
            picker.VerticalAlignment = VerticalAlignment.Center;
            return CreateCellBorder(picker);
        }

        private Control CreateDefaultValueCell()
        {
            var textBlock = new TextBlock();
            textBlock.Classes.Add("parameterValueStyle");
            textBlock.Bind(TextBlock.TextProperty, new Binding("DefaultValue")
            {
                Converter = this.FindResource("EmptyFallback") as IValueConverter
            });
            return CreateCellBorder(textBlock);
        }
    }
}
