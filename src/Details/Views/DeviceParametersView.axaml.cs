/*
 * Code-behind for a tree grid of device parameters, whose editors become editable only when a
 * pointer press activates them. A double click activates a text box, bitmask picker, date-time
 * picker or combo box, or toggles an expandable row; a single click activates a combo box only on
 * its arrow glyph. OnLoaded adds handlers to the grid and the top-level window, and OnUnloaded
 * removes them. While they are attached, keys can close or open search, step through an open
 * dropdown and turn Tab into a row move. A text edit keeps its starting text in Tag, so Escape can
 * put it back, and leaving the box makes it read-only again.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ConfigurationEditor.Infrastructure.Adapters.Presenters;
using ConfigurationEditor.Infrastructure.Adapters.ViewModels;
using ConfigurationEditor.Infrastructure.Details.UserControls;
using System.Windows.Input;
using System.Linq;

namespace ConfigurationEditor.Infrastructure.Details.Views;

public partial class DeviceParametersView : UserControl
{
    /// <summary>
    /// Bottom margin given to the rows presenter, so the last row can scroll clear of the grid's
    /// lower edge.
    /// </summary>
    private const double TreeBottomScrollSpace = 18d;
    // Set once the search grid's visibility handler is added, so a reload adds no second one.
    private bool _searchBoxAutoFocusSubscribed;

    public DeviceParametersView()
    {
        InitializeComponent();
        // The grid hands the viewport width to its columns only when the viewport changes, so a
        // source set after layout, such as the tree rebuilt by a rollback, gets it here; otherwise
        // its star columns keep their minimum widths.
        parametersTreeDataGrid.PropertyChanged += (_, args) =>
        {
            if (args.Property == TreeDataGrid.SourceProperty && parametersTreeDataGrid.Scroll is { } scroll)
                parametersTreeDataGrid.Columns?.ViewportChanged(new Rect(scroll.Viewport));
        };
    }

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);

        if (DataContext is DeviceParametersPresenter presenter 
            && presenter.Context is DeviceConfigViewModel vm)
        {
            // Replaces any callback set earlier, so the view model scrolls whichever view loaded
            // last.
            vm.ScrollToTopRequested = ScrollToTop;
        }
        SubscribeSearchBoxAutoFocus();
        if (TopLevel.GetTopLevel(this) is { } topLevel)
        {
            topLevel.KeyDown += OnGlobalKeyDown;
            // A tunnel handler on the window runs before any control inside it sees the key, so
            // dropdown navigation is decided before the open ComboBox handles the key itself.
            topLevel.AddHandler(KeyDownEvent, OnComboBoxDropdownNavigation, RoutingStrategies.Tunnel);
        }
        // The final true lets presses already handled by the cells' own controls still reach this
        // handler.
        parametersTreeDataGrid.AddHandler(PointerPressedEvent, OnParameterCellPointerPressed, RoutingStrategies.Bubble, true);
        // Tunnel routing catches Tab on its way down, before the focused cell can move focus with
        // it.
        parametersTreeDataGrid.AddHandler(KeyDownEvent, OnTreeDataGridTabNavigation, RoutingStrategies.Tunnel);
        // Posted at Loaded priority so the grid's template has built its rows presenter; if none
        // is found then, the margin is not set and the search is not retried.
        Dispatcher.UIThread.Post(ApplyTreeDataGridBottomPadding, DispatcherPriority.Loaded);
    }

    private void ApplyTreeDataGridBottomPadding()
    {
        var rowsPresenter = parametersTreeDataGrid
            .GetVisualDescendants()
            .OfType<TreeDataGridRowsPresenter>()
            .FirstOrDefault();

        if (rowsPresenter is not null)
        {
            rowsPresenter.Margin = new Thickness(0, 0, 0, TreeBottomScrollSpace);
        }
    }

    protected override void OnUnloaded(RoutedEventArgs e)
    {
        // Mirrors the handlers added in OnLoaded, which runs again on every reload; without this
        // removal each key or press would be handled once more per load.
        parametersTreeDataGrid.RemoveHandler(PointerPressedEvent, OnParameterCellPointerPressed);
        parametersTreeDataGrid.RemoveHandler(KeyDownEvent, OnTreeDataGridTabNavigation);
        if (TopLevel.GetTopLevel(this) is { } topLevel)
        {
            topLevel.KeyDown -= OnGlobalKeyDown;
            topLevel.RemoveHandler(KeyDownEvent, OnComboBoxDropdownNavigation);
        }
        base.OnUnloaded(e);
    }

    private void OnTreeDataGridTabNavigation(object? sender, KeyEventArgs e)
    {
        if (e.Key != Key.Tab)
            return;

        // Any Tab, Shift+Tab included, is swallowed and turned into a Down key raised on the grid,
        // so it moves the row selection down instead of moving focus. The new event carries Down,
        // so it returns early if it passes back through this handler.
        e.Handled = true;
        parametersTreeDataGrid.RaiseEvent(new KeyEventArgs { RoutedEvent = KeyDownEvent, Key = Key.Down });
    }

    private void OnComboBoxDropdownNavigation(object? sender, KeyEventArgs e)
    {
        // The handler sits on the whole window, so a hidden instance of this view must not react.
        if (!IsEffectivelyVisible)
            return;

        if (e.Key is not (Key.Tab or Key.Down or Key.Up or Key.PageUp or Key.PageDown))
            return;

        var combo = parametersTreeDataGrid.GetVisualDescendants()
            .OfType<ComboBox>()
            .FirstOrDefault(c => c.IsDropDownOpen);

        if (combo is null) return;

        // Set before the empty check, so a key pressed while an empty dropdown is open is still
        // swallowed.
        e.Handled = true;

        var itemCount = combo.ItemCount;
        if (itemCount == 0) return;

        switch (e.Key)
        {
            case Key.Tab:
            case Key.Down:
            case Key.Up:
                var delta = e.Key switch
                {
                    Key.Tab => e.KeyModifiers.HasFlag(KeyModifiers.Shift) ? -1 : 1,
                    Key.Down => 1,
                    Key.Up => -1,
                    _ => 0
                };
                // Adding itemCount before the modulo keeps the result non-negative and wraps at
                // both ends: with 3 items, Up from index 0 gives (0-1+3)%3 = 2, and Down with no
                // selection (-1) gives (-1+1+3)%3 = 0.
                combo.SelectedIndex = (combo.SelectedIndex + delta + itemCount) % itemCount;
                break;
            case Key.PageUp:
                combo.SelectedIndex = 0;
                break;
            case Key.PageDown:
                combo.SelectedIndex = itemCount - 1;
                break;
        }
    }

    private void ParameterContextMenu_Opened(object? sender, RoutedEventArgs e)
    {
        if (sender is not ContextMenu menu)
            return;

        // Returns as soon as one item is visible; the menu is closed only when every item is
        // hidden, so it never shows up empty.
        foreach (MenuItem item in menu.Items)
        {
            if (item is not null && item.IsVisible)
                return;
        }

        menu.Close();
    }

    private void OnParameterCellPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
        {
            return;
        }

        // A single press counts only on the combo box's arrow glyph, found as its first Viewbox; a
        // press elsewhere in that cell returns without doing anything.
        if (e.ClickCount == 1
            && e.Source is ContentPresenter { Child: Border { Child: Grid editorGrid } })
        {
            var comboBox = editorGrid.Children.OfType<ComboBox>().FirstOrDefault();
            if (comboBox?.IsEnabled == true)
            {
                var viewbox = comboBox.GetVisualDescendants().OfType<Viewbox>().FirstOrDefault();
                if (viewbox is not null)
                {
                    // TranslatePoint gives null when the two visuals are not in a connected tree.
                    var topLeft = viewbox.TranslatePoint(new Point(0, 0), comboBox);
                    if (topLeft.HasValue)
                    {
                        // Both the rectangle and the pointer position are in the combo box's
                        // coordinates, so Contains compares like with like.
                        var dropdownArrow = new Rect(topLeft.Value, viewbox.Bounds.Size);
                        if (dropdownArrow.Contains(e.GetPosition(comboBox)))
                        {
                            ActivateComboBox(comboBox);
                        }
                    }
                }
            }

            return;
        }

        if (e.ClickCount == 2)
        {
            var sourceVisual = e.Source as Visual;
            // A double click inside a ToggleButton finds no row, so no expander is toggled from
            // here.
            var row = sourceVisual?.FindAncestorOfType<ToggleButton>() is null
                ? sourceVisual?.FindAncestorOfType<TreeDataGridRow>()
                : null;
            var expanderCell = row?.GetVisualDescendants().OfType<TreeDataGridExpanderCell>().FirstOrDefault();

            // An expandable row comes first: a double click anywhere on it toggles the row, and no
            // editor in it is activated.
            if (expanderCell?.ShowExpander == true)
            {
                expanderCell.IsExpanded = !expanderCell.IsExpanded;
            }
            else if (e.Source is Border { Child: TextBox valueTextBox })
            {
                ActivateTextBox(valueTextBox);
            }
            else if (e.Source is Border { Child: BitmaskPickerControl bitmask })
            {
                if (bitmask.IsEditable)
                {
                    ActivateBitmaskControl(bitmask);
                }
            }
            else if (e.Source is Border { Child: Grid { Children: var gridChildren } })
            {
                var textBox = gridChildren.OfType<TextBox>().FirstOrDefault();
                if (textBox is not null)
                {
                    ActivateTextBox(textBox);
                }
            }
            else if (e.Source is ContentPresenter { Child: Border { Child: Control editor } })
            {
                // Each case returns after it; any other editor type does nothing.
                switch (editor)
                {
                    case Grid { Children: var editorChildren}:
                        var comboBox = editorChildren.OfType<ComboBox>().FirstOrDefault();
                        if (comboBox?.IsEnabled == true)
                        {
                            ActivateComboBox(comboBox);
                        }
                        return;

                    case DateTimePickerControl dateTimePickerControl:
                        if (dateTimePickerControl.IsEditable)
                        {
                            ActivateDateTimePicker(dateTimePickerControl);
                        }
                        return;
                }
            }
        }
    }

    private static void ActivateBitmaskControl(BitmaskPickerControl bitmask)
    {
        bitmask.IsHitTestVisible = true;
        bitmask.Focusable = true;
        bitmask.Open();
        // The handler is declared first so the lambda can refer to itself and unsubscribe after
        // the first close.
        EventHandler handler = null!;
        handler = (_, _) =>
        {
            bitmask.PickerPopupClosed -= handler;
        };
        bitmask.PickerPopupClosed += handler;
    }

    private static void ActivateTextBox(TextBox textBox)
    {
        // Saved before the box becomes editable, so Escape in Parameter_TextBox_KeyDown can bring
        // this text back.
        SaveOriginalValue(textBox);
        textBox.Focusable = true;
        textBox.IsReadOnly = false;
        textBox.IsHitTestVisible = true;
        textBox.Focus();
        // Focus first, then select all, so the first key typed replaces the whole value.
        textBox.SelectAll();
    }

    private static void ActivateComboBox(ComboBox comboBox)
    {
        comboBox.IsHitTestVisible = true;
        comboBox.IsDropDownOpen = true;
        comboBox.Focusable = true;
        comboBox.Focus();

        EventHandler handler = null!;
        handler = (_, _) =>
        {
            comboBox.DropDownClosed -= handler;
        };
        comboBox.DropDownClosed += handler;
    }

    private static void ActivateDateTimePicker(DateTimePickerControl picker)
    {
        picker.IsHitTestVisible = true;
        picker.Focusable = true;
        picker.Open();
        EventHandler handler = null!;
        handler = (_, _) =>
        {
            picker.PickerPopupClosed -= handler;
        };
        picker.PickerPopupClosed += handler;
    }

    private static void TextCell_LostFocus(object? sender, RoutedEventArgs e)
    {
        if (sender is TextBox textBox)
        {
            // Undoes ActivateTextBox but keeps the edited text, so losing focus commits the edit.
            textBox.IsReadOnly = true;
            textBox.IsHitTestVisible = false;
            textBox.Focusable = false;
        }
    }

    private static void Parameter_TextBox_KeyDown(object? sender, KeyEventArgs e)
    {
        if (sender is not TextBox textBox)
        {
            return;
        }

        if (e.Key != Key.Enter && e.Key != Key.Escape)
        {
            return;
        }

        // Escape brings back the saved text and Enter keeps the new text. Both then make the box
        // inert and focus its cell, so keyboard navigation goes on in the grid.
        if (e.Key == Key.Escape)
        {
            RestoreOriginalValue(textBox);
        }

        textBox.IsReadOnly = true;
        textBox.IsHitTestVisible = false;
        textBox.Focusable = false;

        textBox.FindAncestorOfType<TreeDataGridCell>()?.Focus();
        e.Handled = true;
    }

    private static void SaveOriginalValue(TextBox textBox)
    {
        textBox.Tag = textBox.Text;
    }

    private static void RestoreOriginalValue(TextBox textBox)
    {
        // If Tag was never set or holds no string, the text becomes null.
        textBox.Text = textBox.Tag as string;
    }

    private void SubscribeSearchBoxAutoFocus()
    {
        var searchGrid = this.FindControl<Grid>("searchGrid");
        // The flag stops a reload from adding a second visibility handler to the same grid.
        if (searchGrid is null || _searchBoxAutoFocusSubscribed)
        {
            return;
        }
        _searchBoxAutoFocusSubscribed = true;

        searchGrid.PropertyChanged += (_, args) =>
        {
            if (args.Property != IsVisibleProperty)
            {
                return;
            }

            if (!searchGrid.IsVisible)
            {
                return;
            }

            // Posted so the focus call runs after the current property-change notification has
            // returned.
            Dispatcher.UIThread.Post(() =>
            {
                var searchBox = this.FindControl<TextBox>("searchTextBox");
                if (searchBox is null)
                {
                    return;
                }

                searchBox.Focus();
            }, DispatcherPriority.Input);
        };
    }

    public void ScrollToTop()
    {
        // Scroll is null until the grid's template supplies its scroll viewer, and then nothing
        // happens.
        var scrollViewer = this.FindControl<TreeDataGrid>("parametersTreeDataGrid")?.Scroll;
        if (scrollViewer is not null)
        {
            // Keep the horizontal offset, scroll vertically to the top
            scrollViewer.Offset = new Vector(scrollViewer.Offset.X, 0);
        }
    }

    private void ClearSearchButton_Click(object? sender, RoutedEventArgs e)
    {
        var searchBox = this.FindControl<TextBox>("searchTextBox");
        // Only moves focus back to the box; this handler itself clears no text.
        searchBox?.Focus();
    }

    private void OnGlobalKeyDown(object? sender, KeyEventArgs e)
    {
        if (!IsEffectivelyVisible)
            return;

        if (DataContext is not DeviceParametersPresenter { Context: DeviceConfigViewModel vm })
            return;

        switch (e.Key)
        {
            // Escape is handled only while search is shown; at any other time it passes on to
            // other handlers.
            case Key.Escape when vm.IsSearchVisible:
                vm.ToggleSearchCommand.Execute(null);
                e.Handled = true;
                break;
            // Only Ctrl alone matches, so Ctrl+Shift+F is ignored. The box is focused even when
            // search was already visible.
            case Key.F when e.KeyModifiers == KeyModifiers.Control:
                if (!vm.IsSearchVisible)
                {
                    vm.IsSearchVisible = true;
                }

                this.FindControl<TextBox>("searchTextBox")?.Focus();
                e.Handled = true;
                break;
        }
    }
}
