/*
 * Builds, in code, the cell editors for enumeration, date, date-time and time parameters, each
 * bound by path to the row's data context. The enum editor stacks a combo box and two hint texts
 * in one grid, and bound flags decide which of them is visible. The date and time templates create
 * a new editor for every node they display. Every editor is returned through CreateCellBorder, so
 * each one gets the same cell wrapper.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using ConfigurationEditor.Infrastructure.Adapters.ViewModels;
using ConfigurationEditor.Infrastructure.Details.Converters;
using ConfigurationEditor.Infrastructure.Details.UserControls;
using ConfigurationEditor.Infrastructure.Properties;

namespace ConfigurationEditor.Infrastructure.Details.Views;

/// <summary>
///     Представляет представление свойств устройства.
/// </summary>
public partial class DeviceParametersView : UserControl
{
    #region Fields
    /// <summary>
    /// Shared immutable brushes are created once per type and reused by every editor these methods
    /// build.
    /// </summary>
    private static readonly IBrush TransparentBrush = new ImmutableSolidColorBrush(0x00FFFFFF);
    private static readonly IBrush DropDownGlyphBrush = new ImmutableSolidColorBrush(0xFF828DA9);
    private static readonly IBrush HintTextBrush = new ImmutableSolidColorBrush(0xFF585E6C);
    private static readonly IBrush OptionTextBrush = new ImmutableSolidColorBrush(0xFFC8CBD1);
    #endregion

    #region Methods
    /// <summary>
    ///     Создаёт подсказку, отображаемую поверх выпадающего списка.
    /// </summary>
    private static TextBlock CreateHintText(string text, string visibilityPath)
    {
        var textBlock = new TextBlock
        {
            Text = text,
            Foreground = HintTextBrush,
            FontSize = 14,
            Padding = new Thickness(16, 2, 16, 2),
            VerticalAlignment = VerticalAlignment.Center,
            Focusable = false,
            IsHitTestVisible = false
        };
        // The hint is visible only while the property at visibilityPath is true; because it is not
        // hit-testable, pointer input goes to the control underneath.
        textBlock.Bind(Visual.IsVisibleProperty, new Binding(visibilityPath));
        return textBlock;
    }

    /// <summary>
    ///     Создаёт редактор параметра-перечисления.
    /// </summary>
    private static Control CreateEnumParameterEditor()
    {
        var comboBox = new ComboBox();
        comboBox.Classes.Add("configCombo");
        // Both bindings resolve against the row's data context, so the selected item is expected
        // to be one of the objects in EnumOptions.
        comboBox.Bind(ItemsControl.ItemsSourceProperty, new Binding("EnumOptions"));
        comboBox.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedEnumOption"));
        comboBox.Bind(InputElement.IsEnabledProperty, new Binding("IsEditable"));
        comboBox.Focusable = false;
        comboBox.IsHitTestVisible = false;
        comboBox.MaxDropDownHeight = 200;
        comboBox.BorderThickness = new Thickness(0);
        comboBox.Background = TransparentBrush;
        comboBox.Bind(TemplatedControl.ForegroundProperty, new Binding("EnumParameterTextBrush"));
        comboBox.Margin = new Thickness(0);
        comboBox.Padding = new Thickness(0);
        comboBox.FontSize = 14;
        comboBox.HorizontalAlignment = HorizontalAlignment.Stretch;
        comboBox.VerticalAlignment = VerticalAlignment.Center;
        // The leading "!" negates the bound flag, so the combo box is hidden exactly when the
        // read-only placeholder is shown, and the two never appear together.
        comboBox.Bind(Visual.IsVisibleProperty, new Binding("!ShowDisabledPlaceholder"));
        comboBox.FocusAdorner = null;
        comboBox.ItemTemplate = CreateEnumOptionTemplate();
        // While the combo box is disabled, any Viewbox in its template is hidden.
        comboBox.Styles.Add(new Style(x => x.OfType<ComboBox>().Class(":disabled").Template().OfType<Viewbox>())
        {
            Setters = { new Setter(Visual.IsVisibleProperty, false) }
        });
        // The colour reaches only a PathIcon named DropDownGlyph inside combo boxes that carry the
        // configCombo class added above.
        comboBox.Styles.Add(new Style(x => x.OfType<ComboBox>().Class("configCombo").Template().OfType<PathIcon>().Name("DropDownGlyph"))
        {
            Setters = { new Setter(TemplatedControl.ForegroundProperty, DropDownGlyphBrush) }
        });

        // All three children share the grid's single cell, and later children draw on top, so both
        // hint texts overlay the combo box.
        var grid = new Grid();
        grid.Children.Add(comboBox);
        grid.Children.Add(CreateHintText("Выберите значение", "ShowSelectHint"));
        // The select hint and the read-only placeholder use different flags, so either one can
        // appear without the other.
        grid.Children.Add(CreateHintText(Properties.Resources.ReadOnlyValueWatermark, "ShowDisabledPlaceholder"));

        return CreateCellBorder(grid);
    }

    /// <summary>
    ///     Создаёт шаблон элемента выпадающего списка перечисления.
    /// </summary>
    private static IDataTemplate CreateEnumOptionTemplate()
    {
        // Typed as object, the template accepts any option item and shows whatever its Label
        // property resolves to.
        return new FuncDataTemplate<object>((_, _) =>
        {
            var textBlock = new TextBlock
            {
                Foreground = OptionTextBrush,
                FontSize = 14,
                Padding = new Thickness(16, 2, 16, 2)
            };
            // An item without a Label property resolves no text here, so its row in the list is
            // blank.
            textBlock.Bind(TextBlock.TextProperty, new Binding("Label"));
            return textBlock;
        });
    }

    /// <summary>
    ///     Создаёт шаблон параметра даты и времени.
    /// </summary>
    private static IDataTemplate CreateDateTimeParameterTemplate()
    {
        // Date-time and date nodes share one editor builder and differ only in the picker mode
        // passed in.
        return new FuncDataTemplate<DateTimeParameterNode>((_, _) => CreateDateTimeParameterEditor(PickerMode.DateTime));
    }

    /// <summary>
    ///     Создаёт шаблон параметра даты.
    /// </summary>
    private static IDataTemplate CreateDateParameterTemplate()
    {
        return new FuncDataTemplate<DateParameterNode>((_, _) => CreateDateTimeParameterEditor(PickerMode.DateOnly));
    }

    /// <summary>
    ///     Создаёт шаблон параметра времени.
    /// </summary>
    private static IDataTemplate CreateTimeParameterTemplate()
    {
        // Time nodes use a separate builder rather than a picker mode of the shared date editor.
        return new FuncDataTemplate<TimeParameterNode>((_, _) => CreateTimeParameterEditor());
    }

    /// <summary>
    ///     Создаёт редактор параметра даты и (или) времени.
    /// </summary>
    private static Control CreateDateTimeParameterEditor(PickerMode mode)
    {
        var picker = new DateTimePickerControl
        {
            Mode = mode
        };
        // IsEditable goes to the picker's own property instead of IsEnabled, so the picker itself
        // decides how a read-only value is shown.
        picker.Bind(DateTimePickerControl.IsEditableProperty, new Binding("IsEditable"));
        picker.Focusable = false;
        picker.IsHitTestVisible = false;
        // The stored PreparedValue passes through the DeviceDateTimeConverter in both directions,
        // so a date picked in the control is written back through the same converter.
        picker.Bind(DateTimePickerControl.SelectedDateTimeProperty, new Binding("PreparedValue")
        {
            Converter = DeviceDateTimeConverter.Instance,
            Mode = BindingMode.TwoWay
        });

        return CreateCellBorder(picker);
    }
    #endregion
}
