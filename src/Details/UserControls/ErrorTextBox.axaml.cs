/*
 * Wraps an inner text box in a user control that exposes its settings as Avalonia styled
 * properties, so markup that uses the control can set or bind them: text, size, enabled state,
 * watermark, error tooltip content and tooltip layout, and content shown inside the box on the
 * right. Each CLR property only reads or writes its styled property through GetValue and SetValue,
 * so values from bindings and styles take part in Avalonia's usual value resolution. The
 * constructor loads the control's XAML, and only SelectAll reaches the inner textBox directly.
 */
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia;

namespace ConfigurationEditor.Infrastructure.Details.UserControls;

public partial class ErrorTextBox : UserControl
{
    /// <summary>
    /// Defines the <see cref="Text"/> property
    /// </summary>
    public static readonly StyledProperty<string> TextProperty = AvaloniaProperty.Register<ErrorTextBox, string>(nameof(Text), string.Empty);

    /// <summary>
    /// Widthの値をTextBoxにBinding
    /// </summary>
    public static readonly StyledProperty<double> WidthProperty = AvaloniaProperty.Register<ErrorTextBox, double>(nameof(Width), double.NaN);

    /// <summary>
    /// Heightの値をTextBoxにBinding
    /// </summary>
    public static readonly StyledProperty<double> HeightProperty = AvaloniaProperty.Register<ErrorTextBox, double>(nameof(Height), double.NaN);

    /// <summary>
    /// IsEnabledの値をTextBoxにBinding
    /// </summary>
    public static readonly StyledProperty<bool> IsEnabledProperty = AvaloniaProperty.Register<ErrorTextBox, bool>(nameof(IsEnabled), true);

    /// <summary>
    /// TextBoxのWatermarkをBinding
    /// </summary>
    public static readonly StyledProperty<string?> WatermarkProperty = AvaloniaProperty.Register<ErrorTextBox, string?>(nameof(Watermark));

    /// <summary>
    /// エラーハイライト時に表示するツールチップをBinding
    /// </summary>
    public static readonly StyledProperty<object?> ErrorTooltipProperty = AvaloniaProperty.Register<ErrorTextBox, object?>(nameof(ErrorTooltip));

    /// <summary>
    /// ツールチップのタイトル
    /// </summary>
    public static readonly StyledProperty<string> TooltipTitleProperty = AvaloniaProperty.Register<ErrorTextBox, string>(nameof(TooltipTitle), string.Empty);

    /// <summary>
    /// ツールチップのヘルプテキスト
    /// </summary>
    public static readonly StyledProperty<string?> TooltipHelpTextProperty = AvaloniaProperty.Register<ErrorTextBox, string?>(nameof(TooltipHelpText));

    /// <summary>
    /// ツールチップの水平オフセット
    /// </summary>
    public static readonly StyledProperty<double> TooltipHorizontalOffsetProperty = AvaloniaProperty.Register<ErrorTextBox, double>(nameof(TooltipHorizontalOffset), -10.0);

    /// <summary>
    /// ツールチップの垂直オフセット
    /// </summary>
    public static readonly StyledProperty<double> TooltipVerticalOffsetProperty = AvaloniaProperty.Register<ErrorTextBox, double>(nameof(TooltipVerticalOffset), 0.0);

    /// <summary>
    /// ツールチップの配置
    /// </summary>
    public static readonly StyledProperty<PlacementMode> TooltipPlacementProperty = AvaloniaProperty.Register<ErrorTextBox, PlacementMode>(nameof(TooltipPlacement), PlacementMode.Right);

    /// <summary>
    /// ツールチップの表示遅延
    /// </summary>
    public static readonly StyledProperty<int> TooltipShowDelayProperty = AvaloniaProperty.Register<ErrorTextBox, int>(nameof(TooltipShowDelay), 200);

    /// <summary>
    /// TextBoxの内部右側に表示するコンテンツ
    /// </summary>
    public static readonly StyledProperty<object?> InnerRightContentProperty = AvaloniaProperty.Register<ErrorTextBox, object?>(nameof(InnerRightContent));

    public ErrorTextBox()
    {
        // Loads the control's XAML and sets up the textBox field, so this must run before
        // SelectAll or anything else that uses textBox.
        this.InitializeComponent();
    }

    /// <summary>
    /// Gets or sets the text within this text box.
    /// </summary>
    public string Text
    {
        // Reads through the property store, so a value set by a binding or style is what comes
        // back; with nothing set it is the registered default, an empty string, not null.
        get => GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    /// <summary>
    /// コントロールの幅
    /// </summary>
    public double Width
    {
        // Because this Width is declared on ErrorTextBox, code holding an ErrorTextBox reference
        // reads and writes WidthProperty, while code holding a Control reference reaches the
        // inherited Width instead; the default NaN is what Avalonia layout treats as no fixed
        // size.
        get => GetValue(WidthProperty);
        set => SetValue(WidthProperty, value);
    }

    /// <summary>
    /// コントロールの高さ
    /// </summary>
    public double Height
    {
        // Same split as Width: an ErrorTextBox reference uses HeightProperty, whose default is
        // NaN.
        get => GetValue(HeightProperty);
        set => SetValue(HeightProperty, value);
    }

    /// <summary>
    /// コントロールが有効かどうか
    /// </summary>
    public bool IsEnabled
    {
        // An ErrorTextBox reference reaches IsEnabledProperty, which defaults to true, rather than
        // the inherited IsEnabled.
        get => GetValue(IsEnabledProperty);
        set => SetValue(IsEnabledProperty, value);
    }

    /// <summary>
    /// テキストボックスのWatermark
    /// </summary>
    public string? Watermark
    {
        get => GetValue(WatermarkProperty);
        set => SetValue(WatermarkProperty, value);
    }

    /// <summary>
    /// エラーハイライト時に表示するツールチップ
    /// </summary>
    public object? ErrorTooltip
    {
        // Typed as object so any content, from a string to a whole control, can serve as the
        // tooltip; it defaults to null.
        get => GetValue(ErrorTooltipProperty);
        set => SetValue(ErrorTooltipProperty, value);
    }

    /// <summary>
    /// ツールチップのタイトル
    /// </summary>
    public string TooltipTitle
    {
        // Defaults to an empty string rather than null, unlike TooltipHelpText, which may be null.
        get => GetValue(TooltipTitleProperty);
        set => SetValue(TooltipTitleProperty, value);
    }

    /// <summary>
    /// ツールチップのヘルプテキスト
    /// </summary>
    public string? TooltipHelpText
    {
        get => GetValue(TooltipHelpTextProperty);
        set => SetValue(TooltipHelpTextProperty, value);
    }

    /// <summary>
    /// ツールチップの水平オフセット
    /// </summary>
    public double TooltipHorizontalOffset
    {
        // The default is -10.0; with the default Right placement this moves the tooltip 10 units
        // back toward the control.
        get => GetValue(TooltipHorizontalOffsetProperty);
        set => SetValue(TooltipHorizontalOffsetProperty, value);
    }

    /// <summary>
    /// ツールチップの垂直オフセット
    /// </summary>
    public double TooltipVerticalOffset
    {
        get => GetValue(TooltipVerticalOffsetProperty);
        set => SetValue(TooltipVerticalOffsetProperty, value);
    }

    /// <summary>
    /// ツールチップの配置
    /// </summary>
    public PlacementMode TooltipPlacement
    {
        // The default is PlacementMode.Right, which places the tooltip beside the control's right
        // edge.
        get => GetValue(TooltipPlacementProperty);
        set => SetValue(TooltipPlacementProperty, value);
    }

    /// <summary>
    /// ツールチップの表示遅延
    /// </summary>
    public int TooltipShowDelay
    {
        // The default is 200, and the value is stored as an int.
        get => GetValue(TooltipShowDelayProperty);
        set => SetValue(TooltipShowDelayProperty, value);
    }

    /// <summary>
    /// TextBoxの内部右側に表示するコンテンツ
    /// </summary>
    public object? InnerRightContent
    {
        // Typed as object, so any content can sit inside the box on its right; it defaults to
        // null.
        get => GetValue(InnerRightContentProperty);
        set => SetValue(InnerRightContentProperty, value);
    }

    /// <summary>
    /// Forwards to the inner textBox so callers can select its whole text without reaching into the
    /// control's content.
    /// </summary>
    public void SelectAll()
    {
        textBox.SelectAll();
    }
}
