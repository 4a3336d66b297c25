/*
 * Builds display-only editor cells for time, boolean and text parameters in code, each bound to
 * its row's data context by property path. The time and boolean cells wrap their content in a
 * Border with only a right edge, so neighbouring cells show a vertical divider. The template
 * methods wrap the cell builders in FuncDataTemplate, so each row gets its own control tree. The
 * IServiceProvider is passed down so static resources, such as the time converter, are resolved
 * when a cell is built.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using ConfigurationEditor.Infrastructure.Adapters.ViewModels;
using ConfigurationEditor.Infrastructure.Details.UserControls;

namespace ConfigurationEditor.Infrastructure.Details.Views;

public partial class DeviceParametersView : UserControl
{
    private partial class PreparedEditorBuilders
    {
        public static object BuildTimeEditorCell(IServiceProvider serviceProvider)
        {
            var picker = new DateTimePickerControl
            {
                Mode = PickerMode.TimeOnly
            };
            picker.Bind(DateTimePickerControl.IsEditableProperty, new Binding("IsEditable"));
            // With focus and hit testing turned off, the picker takes no pointer or keyboard input
            // and only shows the value.
            picker.Focusable = false;
            picker.IsHitTestVisible = false;
            // OneTime reads PreparedValue once, when the cell is built, through the converter
            // looked up via serviceProvider. Later changes to PreparedValue are not shown unless
            // the cell is rebuilt.
            picker.Bind(DateTimePickerControl.SelectedTimeSpanProperty, new Binding("PreparedValue")
            {
                Converter = (IValueConverter)new StaticResourceExtension("DeviceTimeSpanConverter").ProvideValue(serviceProvider),
                Mode = BindingMode.OneTime
            });

            return new Border
            {
                BorderBrush = new ImmutableSolidColorBrush(4282204491u),
                BorderThickness = new Thickness(0, 0, 1, 0),
                Child = picker
            };
        }

        public static object BuildBoolEditorTemplate(IServiceProvider serviceProvider)
        {
            // Typing the template to BoolParameterNode limits it to those rows, and the final true
            // marks it as supporting recycling.
            return new FuncDataTemplate<BoolParameterNode>((_, _) => (Control)BuildBoolEditorCell(serviceProvider), true);
        }

        public static object BuildBoolEditorCell(IServiceProvider serviceProvider)
        {
            var combo = new ComboBox();
            combo.Classes.Add("configCombo");
            // OneTime means a selection never writes back to PreparedValue, and later changes to
            // it are not picked up.
            combo.Bind(ComboBox.SelectedItemProperty, new Binding("PreparedValue") { Mode = BindingMode.OneTime });
            combo.Bind(InputElement.IsEnabledProperty, new Binding("IsEditable"));
            combo.Focusable = false;
            combo.IsHitTestVisible = false;
            combo.MaxDropDownHeight = 200;
            combo.BorderThickness = new Thickness(0, 0, 0, 0);
            combo.Background = new ImmutableSolidColorBrush(16777215u);
            combo.Bind(TemplatedControl.ForegroundProperty, new Binding("EnumParameterTextBrush"));
            combo.Margin = new Thickness(0, 0, 0, 0);
            combo.Padding = new Thickness(0, 0, 0, 0);
            combo.FontSize = 14;
            combo.HorizontalAlignment = HorizontalAlignment.Stretch;
            combo.VerticalAlignment = VerticalAlignment.Center;
            // The combo hides whenever the read-only placeholder shows, so the two never overlap
            // in the grid.
            combo.Bind(Visual.IsVisibleProperty, new Binding("!ShowDisabledPlaceholder"));
            combo.FocusAdorner = null;
            // The items are the raw booleans, and the item template below renders each one through
            // BuildBoolOptionText.
            combo.Items.Add(true);
            combo.Items.Add(false);
            combo.ItemTemplate = new FuncDataTemplate(_ => true, (_, _) => (Control)BuildBoolOptionText(serviceProvider), true);
            // This hides the template's Viewbox while the combo is disabled. The next style
            // recolours the DropDownGlyph icon only for combos with the configCombo class.
            combo.Styles.Add(new Style(x => x.OfType<ComboBox>().Class(":disabled").Template().OfType<Viewbox>())
            {
                Setters = { new Setter(Visual.IsVisibleProperty, false) }
            });
            combo.Styles.Add(new Style(x => x.OfType<ComboBox>().Class("configCombo").Template().OfType<PathIcon>().Name("DropDownGlyph"))
            {
                Setters = { new Setter(TemplatedControl.ForegroundProperty, new ImmutableSolidColorBrush(4286746025u)) }
            });

            var selectHint = new TextBlock
            {
                Text = "Выберите значение",
                Foreground = new ImmutableSolidColorBrush(4283981420u),
                FontSize = 14,
                Padding = new Thickness(16, 2, 16, 2),
                VerticalAlignment = VerticalAlignment.Center,
                Focusable = false,
                IsHitTestVisible = false
            };
            selectHint.Bind(Visual.IsVisibleProperty, new Binding("ShowSelectHint"));

            var disabledPlaceholder = new TextBlock
            {
                Text = Properties.Resources.ReadOnlyValueWatermark,
                Foreground = new ImmutableSolidColorBrush(4283981420u),
                FontSize = 14,
                Padding = new Thickness(16, 2, 16, 2),
                VerticalAlignment = VerticalAlignment.Center,
                Focusable = false,
                IsHitTestVisible = false
            };
            disabledPlaceholder.Bind(Visual.IsVisibleProperty, new Binding("ShowDisabledPlaceholder"));

            // All three children share one grid cell, and later children draw on top. The
            // visibility bindings decide which of them is seen.
            var grid = new Grid();
            grid.Children.Add(combo);
            grid.Children.Add(selectHint);
            grid.Children.Add(disabledPlaceholder);

            return new Border
            {
                BorderBrush = new ImmutableSolidColorBrush(4282204491u),
                BorderThickness = new Thickness(0, 0, 1, 0),
                Child = grid
            };
        }

        public static object BuildBoolOptionText(IServiceProvider serviceProvider)
        {
            var text = new TextBlock();
            // An empty Binding targets the DataContext itself, which here is the option item, true
            // or false.
            text.Bind(TextBlock.TextProperty, new Binding());
            text.Padding = new Thickness(16, 2, 16, 2);
            text.Foreground = new ImmutableSolidColorBrush(4291349457u);
            text.FontSize = 14;
            return text;
        }

        public static object BuildTextEditorTemplate(IServiceProvider serviceProvider)
        {
            // This uses the same recycling template pattern as the bool editor, but matches any
            // ParameterNode row.
            return new FuncDataTemplate<ParameterNode>((_, _) => (Control)BuildTextEditorCell(serviceProvider), true);
        }
    }
}
