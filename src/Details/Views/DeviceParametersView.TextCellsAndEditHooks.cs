/*
 * Helpers for the parameters grid that end inline editing and build its display resources. Each
 * edit hook subscribes a one-shot handler to a combo box, date-time picker or bitmask picker; when
 * its popup closes, the handler makes the control stop taking focus and pointer input,
 * unsubscribes itself and moves focus to the enclosing grid cell. The factories build a
 * chrome-free tooltip theme, a set of converter instances, and cell templates whose borders bind
 * to the row's CellBorderThickness.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ConfigurationEditor.Infrastructure.Adapters.ViewModels;
using ConfigurationEditor.Infrastructure.Details.Converters;
using ConfigurationEditor.Infrastructure.Details.UserControls;

namespace ConfigurationEditor.Infrastructure.Details.Views;

public partial class DeviceParametersView : UserControl
{
    private static void EndComboBoxEditOnClose(ComboBox comboBox)
    {
        // Declared as null first so the lambda can refer to itself and remove its own
        // subscription, which makes the handler run once per hook call.
        EventHandler? handler = null;
        handler = (sender, e) =>
        {
            // After the drop-down closes, the combo box no longer takes keyboard focus or pointer
            // hits.
            comboBox.Focusable = false;
            comboBox.IsHitTestVisible = false;
            comboBox.DropDownClosed -= handler;
            // Focus returns to the enclosing TreeDataGridCell; outside a cell the null-conditional
            // call does nothing.
            comboBox.FindAncestorOfType<TreeDataGridCell>()?.Focus();
        };
        comboBox.DropDownClosed += handler;
    }

    private static void EndDateTimeEditOnClose(DateTimePickerControl picker)
    {
        EventHandler? handler = null;
        handler = (sender, e) =>
        {
            picker.Focusable = false;
            picker.IsHitTestVisible = false;
            picker.PickerPopupClosed -= handler;
            // Clears the trigger button's border brush and makes its background transparent once
            // the popup has closed.
            picker.TriggerButton.BorderBrush = null;
            picker.TriggerButton.Background = Brushes.Transparent;
            picker.FindAncestorOfType<TreeDataGridCell>()?.Focus();
        };
        picker.PickerPopupClosed += handler;
    }

    private void FocusSearchBoxWhenShown(Grid searchGrid)
    {
        searchGrid.PropertyChanged += (sender, args) =>
        {
            // Only a change to IsVisible that leaves the grid visible goes on; other property
            // changes and hiding are ignored.
            if (args.Property != Visual.IsVisibleProperty || !searchGrid.IsVisible)
            {
                return;
            }

            // Posted at Input priority, so focusing runs after the current property-change
            // notification; if no TextBox named searchTextBox is found, nothing is focused.
            Dispatcher.UIThread.Post(() => this.FindControl<TextBox>("searchTextBox")?.Focus(), DispatcherPriority.Input);
        };
    }

    private static void EndBitmaskEditOnClose(BitmaskPickerControl bitmask)
    {
        EventHandler? handler = null;
        handler = (sender, e) =>
        {
            bitmask.Focusable = false;
            bitmask.IsHitTestVisible = false;
            bitmask.PickerPopupClosed -= handler;
            // Here focus moves to the cell before the trigger button's border and background are
            // reset.
            bitmask.FindAncestorOfType<TreeDataGridCell>()?.Focus();
            bitmask.TriggerButton.BorderBrush = null;
            bitmask.TriggerButton.Background = Brushes.Transparent;
        };
        bitmask.PickerPopupClosed += handler;
    }

    private static ControlTheme CreateToolTipTheme()
    {
        var theme = new ControlTheme(typeof(ToolTip));
        // A fully transparent background and border, so the tooltip adds no chrome around its
        // content.
        theme.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, TransparentBrush));
        theme.Setters.Add(new Setter(TemplatedControl.BorderBrushProperty, TransparentBrush));
        theme.Setters.Add(new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)));
        theme.Setters.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(0)));
        // The template is a bare ContentPresenter bound to the tooltip's Content, so only the
        // content itself is drawn.
        theme.Setters.Add(new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate((_, _) => new ContentPresenter
        {
            Background = TransparentBrush,
            BorderBrush = TransparentBrush,
            BorderThickness = new Thickness(0),
            [!ContentPresenter.ContentProperty] = new TemplateBinding(ContentControl.ContentProperty),
            Padding = new Thickness(0)
        })));
        return theme;
    }

    private static object[] CreateConverterResources()
    {
        // Each call returns new converter instances.
        return new object[]
        {
            new DeviceOperationIconVisibilityConverter(),
            new DeviceOperationActiveIconVisibilityConverter(),
            new DeviceOperationDisabledIconVisibilityConverter(),
            new EmptyStringFallbackConverter(),
            new DeviceDateTimeConverter(),
            new DeviceTimeSpanConverter(),
            new DateTimeDisplayConverter(),
            new TimeSpanDisplayConverter()
        };
    }

    private static FuncDataTemplate<CatalogueNode> CreateCatalogueEmptyCellTemplate()
    {
        // The TextBlock has no text binding, so the cell shows only its border, whose thickness
        // comes from the node's CellBorderThickness.
        return new FuncDataTemplate<CatalogueNode>((_, _) => new Border
        {
            BorderBrush = CellBorderBrush,
            [!Border.BorderThicknessProperty] = new Binding("CellBorderThickness"),
            Child = new TextBlock
            {
                Foreground = new ImmutableSolidColorBrush(0xFFC7C9CEu),
                VerticalAlignment = VerticalAlignment.Center
            }
        });
    }

    private static FuncDataTemplate<ParameterNode> CreateParameterNameTemplate()
    {
        return new FuncDataTemplate<ParameterNode>((_, _) => new Border
        {
            BorderBrush = CellBorderBrush,
            [!Border.BorderThicknessProperty] = new Binding("CellBorderThickness"),
            Child = new TextBlock
            {
                FontSize = 14d,
                Foreground = new ImmutableSolidColorBrush(0xFFC7C9CEu),
                [!TextBlock.InlinesProperty] = new Binding("HighlightedNameInlines"),
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis
            }
        });
    }

    private static FuncDataTemplate<ParameterNode> CreateParameterDeviceValueTemplate()
    {
        return new FuncDataTemplate<ParameterNode>((_, _) =>
        {
            var valueText = new TextBlock();
            valueText.Classes.Add("parameterValueStyle");
            // DeviceValue passes through EmptyStringFallbackConverter before it is displayed.
            valueText[!TextBlock.TextProperty] = new Binding("DeviceValue")
            {
                Converter = new EmptyStringFallbackConverter()
            };
            // The text colour depends on the ancestor TreeDataGrid's DeviceOnlinePath value, not
            // on the row, and is converted by OnlineParameterColorConverter.
            valueText[!TextBlock.ForegroundProperty] = new Binding(DeviceOnlinePath)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(TreeDataGrid) },
                Converter = OnlineParameterColorConverter.Instance
            };

            return new Border
            {
                BorderBrush = CellBorderBrush,
                [!Border.BorderThicknessProperty] = new Binding("CellBorderThickness"),
                Child = valueText
            };
        });
    }
}
