/*
 * Turns keyboard and pointer input into calls on the view model, which it reaches through the
 * presenter's Context. The constructor adds a tunnelling key handler so that Enter can add the
 * selected device. Loading hooks the window's KeyDown for Escape and Ctrl+F and focuses the search
 * box whenever its grid becomes visible; unloading unhooks the window handler. A double-tap walks
 * up from the tapped element to find its node and adds that node's device.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using ConfigurationEditor.Infrastructure.Adapters.Presenters;
using ConfigurationEditor.Infrastructure.Adapters.ViewModels;

namespace ConfigurationEditor.Infrastructure.Details.Views;

public partial class DeviceOfflineView : UserControl
{
    // Set once the search grid's visibility handler is added, so a reload adds no second one.
    private bool _searchBoxAutoFocusSubscribed;

    public DeviceOfflineView()
    {
        // With Tunnel routing and handledEventsToo set to true, this runs before the TreeView sees
        // the key, and it still runs if an earlier handler marked the key handled.
        AddHandler(KeyDownEvent, TreeViewControl_OnKeyDown, RoutingStrategies.Tunnel, true);

        InitializeComponent();
    }

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);

        SubscribeSearchBoxAutoFocus();

        var topLevel = TopLevel.GetTopLevel(this);
        if (topLevel is not null)
        {
            // Hooking the top level makes the shortcuts work wherever focus is in the window. The
            // removal in OnUnloaded stops repeated load and unload cycles from stacking up
            // handlers.
            topLevel.KeyDown += OnGlobalKeyDown;
        }
    }

    protected override void OnUnloaded(RoutedEventArgs e)
    {
        var topLevel = TopLevel.GetTopLevel(this);
        if (topLevel is not null)
        {
            topLevel.KeyDown -= OnGlobalKeyDown;
        }

        base.OnUnloaded(e);
    }

    private void SubscribeSearchBoxAutoFocus()
    {
        var searchGrid = this.FindControl<Grid>("SearchGrid");
        if (searchGrid is null || _searchBoxAutoFocusSubscribed)
        {
            return;
        }
        _searchBoxAutoFocusSubscribed = true;

        searchGrid.PropertyChanged += (_, args) =>
        {
            if (args.Property != IsVisibleProperty || !searchGrid.IsVisible)
            {
                return;
            }

            // A hidden control cannot take focus, so focusing is posted to run after the
            // visibility change has been applied.
            Avalonia.Threading.Dispatcher.UIThread.Post(() =>
            {
                var textBox = this.FindControl<TextBox>("SearchTextBox");
                if (textBox is null)
                {
                    return;
                }

                textBox.Focus();
            }, Avalonia.Threading.DispatcherPriority.Input);
        };
    }

    private void ClearSearchButton_Click(object? sender, RoutedEventArgs e)
    {
        // The bound ClearSearchCommand empties the text; this handler only puts focus back in the
        // box.
        this.FindControl<TextBox>("SearchTextBox")?.Focus();
    }

    private void OnGlobalKeyDown(object? sender, KeyEventArgs e)
    {
        // Every instance hears window-wide keys, so an instance that is not showing must ignore
        // them.
        if (!IsEffectivelyVisible)
        {
            return;
        }

        if (DataContext is not DeviceOfflinePresenter presenter ||
            presenter.Context is not DeviceOfflineViewModel vm)
        {
            return;
        }

        switch (e.Key)
        {
            // When search is closed, Escape is left unhandled for other handlers.
            case Key.Escape when vm.IsSearchVisible:
                vm.ToggleSearchCommand.Execute(null);
                e.Handled = true;
                break;
            case Key.F when e.KeyModifiers == KeyModifiers.Control:
                // This only opens search and never toggles it, so pressing Ctrl+F again keeps an
                // open search open.
                if (!vm.IsSearchVisible)
                {
                    vm.IsSearchVisible = true;
                }

                this.FindControl<TextBox>("SearchTextBox")?.Focus();
                e.Handled = true;
                break;
        }
    }

    private void TreeViewControl_OnKeyDown(object? sender, KeyEventArgs e)
    {
        if (DataContext is not DeviceOfflinePresenter presenter ||
            presenter.Context is not DeviceOfflineViewModel vm)
        {
            return;
        }

        // Only a plain Enter counts. On a node without DeviceInfo the key stays unhandled.
        if (e.Key == Key.Enter && e.KeyModifiers == KeyModifiers.None)
        {
            var device = vm.SelectedDevice;
            if (device?.DeviceInfo is not null)
            {
                vm.AddDevice(device.DeviceInfo);
                e.Handled = true;
            }
        }
    }

    private void TreeViewControl_OnDoubleTapped(object? sender, TappedEventArgs e)
    {
        if (DataContext is not DeviceOfflinePresenter presenter ||
            presenter.Context is not DeviceOfflineViewModel vm)
        {
            return;
        }

        if (e.KeyModifiers == KeyModifiers.None)
        {
            var node = TryGetTappedNode(e.Source);
            if (node?.DeviceInfo is not null)
            {
                vm.AddDevice(node.DeviceInfo);
                e.Handled = true;
            }
        }
    }

    private static DeviceOfflineNode? TryGetTappedNode(object? source)
    {
        var current = source as Avalonia.Visual;
        while (current is not null)
        {
            // DataContext is inherited, so the first ancestor of an inner template element that
            // carries a DeviceOfflineNode is that element's row. If no ancestor carries one, the
            // method returns null.
            if (current.DataContext is DeviceOfflineNode node)
            {
                return node;
            }

            current = current.GetVisualParent();
        }

        return null;
    }
}
