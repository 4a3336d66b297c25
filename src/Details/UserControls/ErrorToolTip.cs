/*
 * A user control that shows an error tooltip, exposing its title, error message, optional help
 * text, maximum width and arrow alignment as Avalonia styled properties. The arrow alignment
 * setter also moves OuterArrow and InnerArrow, so it depends on the constructor's
 * InitializeComponent call having run.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

namespace ConfigurationEditor.Infrastructure.Details.UserControls;

public partial class ErrorToolTip : UserControl
{
    public static readonly StyledProperty<string> TitleProperty =
        AvaloniaProperty.Register<ErrorToolTip, string>(nameof(Title), string.Empty);

    public static readonly StyledProperty<string> ErrorMessageProperty =
        AvaloniaProperty.Register<ErrorToolTip, string>(nameof(ErrorMessage), string.Empty);

    public static readonly StyledProperty<string?> HelpTextProperty =
        AvaloniaProperty.Register<ErrorToolTip, string?>(nameof(HelpText));

    /// <summary>
    /// Defaults to 320 when no width is set.
    /// </summary>
    public static readonly StyledProperty<double> MaxWidthProperty =
        AvaloniaProperty.Register<ErrorToolTip, double>(nameof(MaxWidth), 320);

    public static readonly StyledProperty<VerticalAlignment> ArrowVerticalAlignmentProperty =
        AvaloniaProperty.Register<ErrorToolTip, VerticalAlignment>(
            nameof(ArrowVerticalAlignment),
            VerticalAlignment.Center);

    public string Title
    {
        get => GetValue<string>(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public string ErrorMessage
    {
        get => GetValue<string>(ErrorMessageProperty);
        set => SetValue(ErrorMessageProperty, value);
    }

    public string? HelpText
    {
        get => GetValue<string?>(HelpTextProperty);
        set => SetValue(HelpTextProperty, value);
    }

    public double MaxWidth
    {
        get => GetValue<double>(MaxWidthProperty);
        set => SetValue(MaxWidthProperty, value);
    }

    public VerticalAlignment ArrowVerticalAlignment
    {
        get => GetValue<VerticalAlignment>(ArrowVerticalAlignmentProperty);
        set
        {
            SetValue(ArrowVerticalAlignmentProperty, value);

            // Reads the stored value back instead of using value, so the margins follow what the
            // property holds after SetValue.
            if (ArrowVerticalAlignment == VerticalAlignment.Top)
            {
                // Top moves both arrows down 18 units, and the inner arrow stays one unit right of
                // the outer arrow (13 versus 12).
                OuterArrow.Margin = new Thickness(12, 18, 0, 0);
                InnerArrow.Margin = new Thickness(13, 18, 0, 0);
            }
            else
            {
                // Center, Bottom and Stretch all take this branch and set the top offset to 0.
                OuterArrow.Margin = new Thickness(12, 0, 0, 0);
                InnerArrow.Margin = new Thickness(13, 0, 0, 0);
            }
        }
    }

    public ErrorToolTip()
    {
        InitializeComponent();
    }
}
