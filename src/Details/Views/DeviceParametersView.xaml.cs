/*
 * Code-behind for a parameter grid that builds its cell controls and template selector in code and
 * commits edited values to a ParameterNodeViewModel. A cell is a bordered grid with a delayed
 * tooltip showing Description, a read-only TextBox bound to PreparedValue, and a placeholder text
 * laid over it. When a text cell loses focus, the handler finds the enclosing DataGridCell and
 * tells its view model which column index to push. Pressing Enter clears the text selection and
 * raises a synthetic LostFocus, so the value is committed along the same path.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Avalonia.VisualTree;
using ConfigurationEditor.Infrastructure.Details.Templates;
using ConfigurationEditor.Infrastructure.Details.ViewModels.Node;
using System;
using System.Linq;

namespace ConfigurationEditor.Infrastructure.Details.Views
{
    public partial class DeviceParametersView : UserControl
    {
        public DeviceParametersView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the Border as the cell root, so the tooltip and its attached placement settings
        /// cover the whole cell area.
        /// </summary>
        private Control BuildParameterCell()
        {
            var border = new Border
            {
                BorderBrush = new ImmutableSolidColorBrush(0xFF3D414Bu),
                BorderThickness = new Thickness(0, 0, 1, 0),
                Background = new ImmutableSolidColorBrush(0x00FFFFFFu)
            };
            ToolTip.SetHorizontalOffset(border, -10);
            ToolTip.SetVerticalOffset(border, 0);
            ToolTip.SetPlacement(border, PlacementMode.Center);
            ToolTip.SetShowDelay(border, 150);

            // The tooltip's content binds to Description on the inherited DataContext, so each
            // cell shows its own row's description.
            var toolTip = new ToolTip();
            ToolTip.SetTip(border, toolTip);
            // The 'as' cast leaves Theme null when the resource is missing or is not a
            // ControlTheme.
            toolTip.Theme = this.FindResource("TransparentToolTip") as ControlTheme;
            toolTip.Bind(ContentControl.ContentProperty, new Binding("Description"));

            var grid = new Grid();
            border.Child = grid;

            var textBox = new TextBox();
            grid.Children.Add(textBox);
            textBox.Classes.Add("configInput");
            // Background and IsEnabled follow CellValidColor and IsEditable, so validity and
            // editability show without code in this view.
            textBox.Bind(TextBox.TextProperty, new Binding("PreparedValue"));
            textBox.Bind(TemplatedControl.BackgroundProperty, new Binding("CellValidColor"));
            textBox.Bind(IsEnabledProperty, new Binding("IsEditable"));
            textBox.IsReadOnly = true;
            textBox.Focusable = false;
            textBox.IsHitTestVisible = false;
            textBox.VerticalAlignment = VerticalAlignment.Center;
            textBox.FocusAdorner = null;
            // Registering for Direct as well as Bubble lets the handler fire both for LostFocus
            // raised directly on the text box and for LostFocus bubbling up from its children.
            textBox.AddHandler(LostFocusEvent, TextCell_LostFocus, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            textBox.AddHandler(KeyDownEvent, Parameter_TextBox_KeyDown, RoutingStrategies.Direct | RoutingStrategies.Bubble);

            var placeholder = new TextBlock();
            // It is added after the text box in the same single-cell Grid, so it is drawn on top,
            // and with hit testing off it never takes input.
            grid.Children.Add(placeholder);
            placeholder.Bind(TextBlock.TextProperty, new Binding("Placeholder"));
            placeholder.Foreground = new ImmutableSolidColorBrush(0xFF585E6Cu);
            placeholder.FontSize = 14;
            placeholder.Padding = new Thickness(16, 2, 16, 2);
            placeholder.VerticalAlignment = VerticalAlignment.Center;
            placeholder.IsHitTestVisible = false;
            // The placeholder shows only while PreparedValue is null or empty and hides once any
            // text is present.
            placeholder.Bind(IsVisibleProperty, new Binding("PreparedValue") { Converter = StringConverters.IsNullOrEmpty });

            return border;
        }

        /// <summary>
        /// Each template is read from this view's resources by key; a missing key leaves that
        /// selector property null.
        /// </summary>
        private ParameterNodeTemplateSelector BuildParameterNodeTemplateSelector()
        {
            var selector = new ParameterNodeTemplateSelector();
            selector.CatalogueTemplate = this.FindResource("CatalogueTemplate") as IDataTemplate;
            selector.DateTimeTemplate = this.FindResource("DateTimePreparedTemplate") as IDataTemplate;
            selector.TextTemplate = this.FindResource("TextPreparedTemplate") as IDataTemplate;
            selector.EnumTemplate = this.FindResource("EnumPreparedTemplate") as IDataTemplate;
            selector.DateTemplate = this.FindResource("DatePreparedTemplate") as IDataTemplate;
            selector.TimeTemplate = this.FindResource("TimePreparedTemplate") as IDataTemplate;
            selector.BoolTemplate = this.FindResource("BoolPreparedTemplate") as IDataTemplate;
            selector.BitmaskTemplate = this.FindResource("BitmaskPreparedTemplate") as IDataTemplate;
            return selector;
        }

        /// <summary>
        /// Every guard returns without pushing anything, so no value is committed when the cell,
        /// its view model or its column cannot be resolved, or when the row is not editable.
        /// </summary>
        private void TextCell_LostFocus(object? sender, RoutedEventArgs e)
        {
            if (sender is not Control control)
            {
                return;
            }

            var dataCell = control.FindAncestorOfType<DataGridCell>();
            if (dataCell == null)
            {
                return;
            }

            if (dataCell.DataContext is not ParameterNodeViewModel vm)
            {
                return;
            }

            if (!vm.IsEditable)
            {
                return;
            }

            if (dataCell.Column == null)
            {
                return;
            }

            // A ColumnDefinition header is matched by Id against vm.Columns to get the index to
            // push. For example, with column Ids A, B, C and a header Id of B, it calls
            // PushValue(1). If no Id matches, nothing is pushed.
            if (dataCell.Column.Header is ColumnDefinition definition)
            {
                for (int i = 0; i < vm.Columns.Count; i++)
                {
                    if (vm.Columns[i].Id == definition.Id)
                    {
                        vm.PushValue(i);
                        return;
                    }
                }
                return;
            }

            // A plain string header is treated as the single-value column at index 0.
            if (dataCell.Column.Header is string)
            {
                vm.PushValue(0);
            }
        }

        /// <summary>
        /// Any key other than Enter is ignored and its event continues unchanged.
        /// </summary>
        private void Parameter_TextBox_KeyDown(object? sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter)
            {
                return;
            }

            if (sender is not Control control)
            {
                return;
            }

            var dataCell = control.FindAncestorOfType<DataGridCell>();
            if (dataCell == null)
            {
                return;
            }

            // Clear selection
            var textBox = control.GetVisualDescendants().OfType<TextBox>().FirstOrDefault();
            if (textBox != null)
            {
                textBox.SelectionEnd = 0;
                textBox.SelectionStart = 0;
            }

            // Send focus out
            control.RaiseEvent(new RoutedEventArgs(LostFocusEvent));
        }
    }
}
