/*
 * Builds the parameter view's layout and supplies the factories behind the resources that
 * PopulateLayout registers by key. InitializeComponent runs PopulateLayout on the view first and
 * only then looks up the grid by name. The Build* factories wrap the Create* helpers or converter
 * constructors, and the selector factories bundle several templates so that a row gets the
 * template for its node kind. The editors built here bind to PreparedValue, IsEditable and the
 * row's brush properties. They are neither focusable nor hit-test visible, so they show values
 * rather than take input directly.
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
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using ConfigurationEditor.Infrastructure.Adapters.ViewModels;
using ConfigurationEditor.Infrastructure.Details.Converters;
using ConfigurationEditor.Infrastructure.Details.Templates;
using ConfigurationEditor.Infrastructure.Details.UserControls;

namespace ConfigurationEditor.Infrastructure.Details.Views;

/// <summary>
/// Разметка представления строится в PopulateLayout; здесь — её запуск и отложенные ресурсы
/// (конвертеры и шаблоны ячеек), которые PopulateLayout регистрирует по ключам.
/// </summary>
public partial class DeviceParametersView
{
    /// <summary>
    /// Holds null until InitializeComponent has run, so no code may read it from the constructor
    /// before that call.
    /// </summary>
    private TreeDataGrid parametersTreeDataGrid = null!;

    /// <summary>
    /// PopulateLayout must come first: FindControl can only find parametersTreeDataGrid once the
    /// layout has added it to the view's name scope.
    /// </summary>
    private void InitializeComponent()
    {
        PopulateLayout(this);
        parametersTreeDataGrid = this.FindControl<TreeDataGrid>("parametersTreeDataGrid")!;
    }

    /// <summary>
    /// Every Build* method ignores its IServiceProvider argument. The shared signature only lets
    /// PopulateLayout register it as a deferred factory under a key.
    /// </summary>
    private static object BuildTransparentToolTip(IServiceProvider? _) => CreateToolTipTheme();

    private static object BuildNormalIconConverter(IServiceProvider? _) => new DeviceOperationIconVisibilityConverter();

    private static object BuildActiveIconConverter(IServiceProvider? _) => new DeviceOperationActiveIconVisibilityConverter();

    private static object BuildDisabledIconConverter(IServiceProvider? _) => new DeviceOperationDisabledIconVisibilityConverter();

    private static object BuildEmptyFallback(IServiceProvider? _) => new EmptyStringFallbackConverter();

    /// <summary>
    /// Unlike the converter factories above, this hands out the shared Instance instead of
    /// constructing a new converter on each call.
    /// </summary>
    private static object BuildDeviceDateTimeConverter(IServiceProvider? _) => DeviceDateTimeConverter.Instance;

    private static object BuildDeviceTimeSpanConverter(IServiceProvider? _) => DeviceTimeSpanConverter.Instance;

    private static object BuildDateTimeDisplayConverter(IServiceProvider? _) => DateTimeDisplayConverter.Instance;

    private static object BuildTimeSpanDisplayConverter(IServiceProvider? _) => TimeSpanDisplayConverter.Instance;

    private static object BuildCatalogueTemplate(IServiceProvider? _) => CreateCatalogueEmptyCellTemplate();

    private static object BuildCatalogueNameTemplate(IServiceProvider? _) => CreateParameterNameTemplate();

    private static object BuildTextDeviceTemplate(IServiceProvider? _) => CreateParameterDeviceValueTemplate();

    private static object BuildDateTimeDeviceTemplate(IServiceProvider? _) => CreateDateTimeDeviceValueTemplate();

    /// <summary>
    /// Date-only device values reuse the date-time display template, so date and date-time
    /// parameters look the same in the device column.
    /// </summary>
    private static object BuildDateDeviceTemplate(IServiceProvider? _) => CreateDateTimeDeviceValueTemplate();

    private static object BuildTimeDeviceTemplate(IServiceProvider? _) => CreateTimeSpanDeviceValueTemplate();

    private static object BuildBitmaskDeviceTemplate(IServiceProvider? _) => CreateBitmaskDeviceValueTemplate();

    private static object BuildFactoryValueTemplate(IServiceProvider? _) => CreateDefaultValueTemplate();

    /// <summary>
    /// Each cell built from this template gets its own EmptyStringFallbackConverter for the Range
    /// text.
    /// </summary>
    private static object BuildRangeValueTemplate(IServiceProvider? _) => new FuncDataTemplate<ParameterNode>((_, _) =>
    {
        var textBlock = new TextBlock();
        textBlock.Classes.Add("parameterValueStyle");
        textBlock.Bind(TextBlock.TextProperty, new Binding("Range") { Converter = new EmptyStringFallbackConverter() });
        return CreateCellBorder(textBlock);
    });

    /// <summary>
    /// The argument is ignored, so null is passed, and the object result is cast back to
    /// IDataTemplate for the selector.
    /// </summary>
    private static object BuildRangeValueSelector(IServiceProvider? _) => new RangeTemplateSelector
    {
        CatalogueTemplate = CreateCatalogueEmptyCellTemplate(),
        TextTemplate = (IDataTemplate)BuildRangeValueTemplate(null)
    };

    /// <summary>
    /// This is the same selector type as the range column, but text rows show the factory default
    /// value instead of Range; catalogue rows stay empty.
    /// </summary>
    private static object BuildFactoryValueSelector(IServiceProvider? _) => new RangeTemplateSelector
    {
        CatalogueTemplate = CreateCatalogueEmptyCellTemplate(),
        TextTemplate = CreateDefaultValueTemplate()
    };

    /// <summary>
    /// Text, enum and bool rows all get the plain device-value template, so only date, time and
    /// bitmask rows render differently in the device column. Each property receives its own
    /// template instance.
    /// </summary>
    private static object BuildDeviceValueSelector(IServiceProvider? _) => new ParameterNodeTemplateSelector
    {
        CatalogueTemplate = CreateCatalogueEmptyCellTemplate(),
        DateTimeTemplate = CreateDateTimeDeviceValueTemplate(),
        TextTemplate = CreateParameterDeviceValueTemplate(),
        EnumTemplate = CreateParameterDeviceValueTemplate(),
        DateTemplate = CreateDateTimeDeviceValueTemplate(),
        TimeTemplate = CreateTimeSpanDeviceValueTemplate(),
        BoolTemplate = CreateParameterDeviceValueTemplate(),
        BitmaskTemplate = CreateBitmaskDeviceValueTemplate()
    };

    private static object BuildBitmaskPreparedTemplate(IServiceProvider? _) => new FuncDataTemplate<UnsignedParameterNode>((_, _) =>
    {
        var picker = new BitmaskPickerControl
        {
            Focusable = false,
            IsHitTestVisible = false,
            VerticalAlignment = VerticalAlignment.Center
        };
        // Only PreparedValue flows back from the picker; the limits and editability bindings are
        // one-way inputs.
        picker.Bind(BitmaskPickerControl.PreparedValueProperty, new Binding("PreparedValue") { Mode = BindingMode.TwoWay });
        picker.Bind(BitmaskPickerControl.MaxValueProperty, new Binding("MaxValue"));
        picker.Bind(BitmaskPickerControl.SizeBytesProperty, new Binding("SizeBytes"));
        picker.Bind(BitmaskPickerControl.IsEditableProperty, new Binding("IsEditable"));
        picker.Bind(BackgroundProperty, new Binding("CellValidColor"));
        var border = CreateCellBorder(picker);
        // The border is made transparent after CreateCellBorder, so the cell's colour comes from
        // the picker's own background bound to CellValidColor.
        border.Background = TransparentBrush;
        return border;
    });

    private static object BuildEnumPreparedTemplate(IServiceProvider? _) =>
        new FuncDataTemplate<EnumParameterNode>((_, _) => CreateEnumParameterEditor());

    private static object BuildDateTimePreparedTemplate(IServiceProvider? _) => CreateDateTimeParameterTemplate();

    private static object BuildDatePreparedTemplate(IServiceProvider? _) => CreateDateParameterTemplate();

    private static object BuildTimePreparedTemplate(IServiceProvider? _) => CreateTimeParameterTemplate();

    private static object BuildBoolPreparedTemplate(IServiceProvider? _) =>
        new FuncDataTemplate<BoolParameterNode>((_, _) => CreateBoolParameterEditor());

    private static object BuildTextPreparedTemplate(IServiceProvider? _) =>
        new FuncDataTemplate<ParameterNode>((_, _) => CreateTextParameterEditor());

    /// <summary>
    /// In the prepared column, each node kind gets the editor built by its own factory, and
    /// catalogue rows get an empty cell.
    /// </summary>
    private static object BuildPreparedValueSelector(IServiceProvider? _) => new ParameterNodeTemplateSelector
    {
        CatalogueTemplate = CreateCatalogueEmptyCellTemplate(),
        DateTimeTemplate = CreateDateTimeParameterTemplate(),
        TextTemplate = (IDataTemplate)BuildTextPreparedTemplate(null),
        EnumTemplate = (IDataTemplate)BuildEnumPreparedTemplate(null),
        DateTemplate = CreateDateParameterTemplate(),
        TimeTemplate = CreateTimeParameterTemplate(),
        BoolTemplate = (IDataTemplate)BuildBoolPreparedTemplate(null),
        BitmaskTemplate = (IDataTemplate)BuildBitmaskPreparedTemplate(null)
    };

    private static object BuildExpanderCellTemplate(IServiceProvider? _)
    {
        // Each call creates a fresh NameScope, in which BuildExpanderCellContent registers
        // CellBorder and PART_Content. Returning the scope with the root lets lookups resolve
        // inside this cell's template and keeps names from clashing between cells.
        var nameScope = new NameScope();
        return new TemplateResult<Control>(BuildExpanderCellContent(nameScope), nameScope);
    }

    /// <summary>
    /// Редактор времени: часы, минуты, секунды подготовленного значения.
    /// </summary>
    private static Control CreateTimeParameterEditor()
    {
        var picker = new DateTimePickerControl
        {
            Mode = PickerMode.TimeOnly,
            Focusable = false,
            IsHitTestVisible = false
        };
        picker.Bind(DateTimePickerControl.IsEditableProperty, new Binding("IsEditable"));
        // TwoWay with DeviceTimeSpanConverter: the stored value is converted to a TimeSpan for the
        // picker, and a picked time is converted back before it is written to PreparedValue.
        picker.Bind(DateTimePickerControl.SelectedTimeSpanProperty, new Binding("PreparedValue")
        {
            Converter = DeviceTimeSpanConverter.Instance,
            Mode = BindingMode.TwoWay
        });
        return CreateCellBorder(picker);
    }

    /// <summary>
    /// Редактор логического значения: список из «true» и «false» с подсказками поверх, как у перечисления.
    /// </summary>
    private static Control CreateBoolParameterEditor()
    {
        // The items are the two boxed booleans themselves, and SelectedItem is bound TwoWay to
        // PreparedValue, so picking an item writes that boolean back.
        var comboBox = new ComboBox
        {
            Focusable = false,
            IsHitTestVisible = false,
            MaxDropDownHeight = 200,
            BorderThickness = new Thickness(0),
            Background = TransparentBrush,
            Margin = new Thickness(0),
            Padding = new Thickness(0),
            FontSize = 14,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Center,
            FocusAdorner = null,
            ItemsSource = new object[] { true, false },
            ItemTemplate = new FuncDataTemplate<object>((_, _) =>
            {
                var text = new TextBlock { Padding = new Thickness(16, 2, 16, 2), Foreground = OptionTextBrush, FontSize = 14 };
                // A path-less binding targets the item itself, so each option shows the boolean's
                // own text.
                text.Bind(TextBlock.TextProperty, new Binding());
                return text;
            })
        };
        comboBox.Classes.Add("configCombo");
        comboBox.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("PreparedValue") { Mode = BindingMode.TwoWay });
        comboBox.Bind(IsEnabledProperty, new Binding("IsEditable"));
        // The same brush property as the enum editor is used, so bool and enum cells colour their
        // text alike.
        comboBox.Bind(TemplatedControl.ForegroundProperty, new Binding("EnumParameterTextBrush"));
        // This binds to the opposite of the read-only hint's visibility, so either the combo box
        // or that hint shows.
        comboBox.Bind(IsVisibleProperty, new Binding("!ShowDisabledPlaceholder"));
        comboBox.Styles.Add(new Style(x => x.OfType<ComboBox>().Class(":disabled").Template().OfType<Viewbox>())
        {
            Setters = { new Setter(IsVisibleProperty, false) }
        });

        // Later Grid children draw over the combo box in the same cell, and the hints ignore hit
        // testing.
        var grid = new Grid();
        grid.Children.Add(comboBox);
        grid.Children.Add(CreateHintText("Выберите значение", "ShowSelectHint"));
        grid.Children.Add(CreateHintText(Properties.Resources.ReadOnlyValueWatermark, "ShowDisabledPlaceholder"));
        return CreateCellBorder(grid);
    }

    /// <summary>
    /// Текстовый редактор: поле подготовленного значения, подсказка, пока оно пустое, и подсказка
    /// об ошибке при неверном значении.
    /// </summary>
    private static Control CreateTextParameterEditor()
    {
        // Thickness 0,0,1,0 draws only a 1px right-hand divider between this cell and the next
        // column.
        var border = new Border
        {
            BorderBrush = CellBorderBrush,
            BorderThickness = new Thickness(0, 0, 1, 0),
            Background = TransparentBrush
        };
        // The error tip opens below the cell after a 150 ms hover.
        ToolTip.SetPlacement(border, PlacementMode.Bottom);
        ToolTip.SetShowDelay(border, 150);
        var toolTip = new ToolTip { Theme = CreateToolTipTheme() };
        toolTip.Bind(ContentControl.ContentProperty, new Binding("ErrorToolTip"));
        ToolTip.SetTip(border, toolTip);
        // ErrorToolTip raises no change, so whether there is an error is read as the tip opens.
        border.AddHandler(ToolTip.ToolTipOpeningEvent, (_, e) => e.Cancel = string.IsNullOrEmpty((border.DataContext as ParameterNode)?.ErrorMessage));

        // The text box is read-only and takes no pointer input or focus, so the cell only displays
        // PreparedValue.
        var textBox = new TextBox
        {
            IsReadOnly = true,
            Focusable = false,
            IsHitTestVisible = false,
            VerticalAlignment = VerticalAlignment.Center,
            FocusAdorner = null
        };
        textBox.Classes.Add("configInput");
        textBox.Bind(TextBox.TextProperty, new Binding("PreparedValue"));
        textBox.Bind(TemplatedControl.BackgroundProperty, new Binding("CellValidColor"));
        textBox.Bind(IsEnabledProperty, new Binding("IsEditable"));
        // Direct plus Bubble makes the handlers run for events raised on the text box and for ones
        // bubbling up from parts inside its template.
        textBox.AddHandler(LostFocusEvent, TextCell_LostFocus, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        textBox.AddHandler(KeyDownEvent, Parameter_TextBox_KeyDown, RoutingStrategies.Direct | RoutingStrategies.Bubble);

        var placeholder = new TextBlock
        {
            Foreground = HintTextBrush,
            FontSize = 14,
            Padding = new Thickness(16, 2, 16, 2),
            VerticalAlignment = VerticalAlignment.Center,
            IsHitTestVisible = false
        };
        placeholder.Bind(TextBlock.TextProperty, new Binding("InputWatermark"));
        // The watermark shows only while PreparedValue is null or an empty string; for example,
        // once PreparedValue is "5", it hides.
        placeholder.Bind(IsVisibleProperty, new Binding("PreparedValue") { Converter = StringConverters.IsNullOrEmpty });

        // The placeholder is added after the text box, so it draws over it, and clicks pass
        // through it because it is not hit-test visible.
        border.Child = new Grid { Children = { textBox, placeholder } };
        return border;
    }
}
