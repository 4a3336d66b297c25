/*
 * Lets a closed ComboBox pass mouse-wheel scrolling to the scroll area around it instead of
 * changing its selection. Setting the attached DisableWheelSelection property to true adds a
 * tunnel-phase wheel handler. That handler marks the event handled and re-raises a copy on the
 * nearest ScrollContentPresenter ancestor, and setting the property to false removes the handler.
 * The static constructor subscribes to property changes once for all combo boxes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.VisualTree;
using Avalonia.Controls.Presenters;

namespace ConfigurationEditor.Infrastructure.Adapters.Behaviors;

public static class ComboBoxScrollBehavior
{
    public static readonly AttachedProperty<bool> DisableWheelSelectionProperty =
        AvaloniaProperty.RegisterAttached<ComboBox, bool>(
            "DisableWheelSelection", typeof(ComboBoxScrollBehavior));

    [ThreadStatic]
    private static bool _isForwarding;

    static ComboBoxScrollBehavior()
    {
        DisableWheelSelectionProperty.Changed.Subscribe(new DisableWheelObserver());
    }

    private class DisableWheelObserver : IObserver<AvaloniaPropertyChangedEventArgs<bool>>
    {
        public void OnNext(AvaloniaPropertyChangedEventArgs<bool> e)
        {
            if (e.Sender is not ComboBox comboBox) return;

            // Removing the handler first means repeated true values never attach it twice, and
            // handledEventsToo makes it run even after something earlier has handled the event.
            comboBox.RemoveHandler(InputElement.PointerWheelChangedEvent, OnWheelChanged);

            if (e.NewValue.GetValueOrDefault())
            {
                comboBox.AddHandler(InputElement.PointerWheelChangedEvent,
                    OnWheelChanged, RoutingStrategies.Tunnel, true);
            }
        }

        public void OnError(Exception error) { }
        public void OnCompleted() { }
    }

    public static void SetDisableWheelSelection(ComboBox element, bool value)
        => element.SetValue(DisableWheelSelectionProperty, value);

    public static bool GetDisableWheelSelection(ComboBox element)
        => element.GetValue(DisableWheelSelectionProperty);

    private static ScrollContentPresenter? FindScrollTarget(Avalonia.Visual? start)
    {
        var cur = start?.GetVisualParent();
        var seen = new HashSet<Avalonia.Visual>();

        while (cur != null)
        {
            // The seen set ends the walk if the parent chain ever loops back on itself.
            if (!seen.Add(cur))
                break;

            if (cur is ScrollContentPresenter scp)
                return scp;

            var next = cur.GetVisualParent();
            if (next is not null)
            {
                cur = next;
                continue;
            }

            // When there is no visual parent, the walk continues through the logical parent
            // instead.
            cur = (cur as Avalonia.LogicalTree.ILogical)?.LogicalParent as Avalonia.Visual;
        }

        return null;
    }

    private static void OnWheelChanged(object? sender, PointerWheelEventArgs e)
    {
        // An open drop-down keeps the wheel event so that its own list can scroll.
        if (sender is not ComboBox cb || cb.IsDropDownOpen) return;

        var arrivedUnhandled = !e.Handled;
        e.Handled = true;

        // Only events that arrived unhandled with a nonzero vertical delta are forwarded, but every
        // event is marked handled so the ComboBox does not change its selection.
        if (!arrivedUnhandled || e.Delta.Y == 0) return;

        var scp = FindScrollTarget(cb);
        if (scp == null)
            return;

        // The forwarded event keeps the same pointer, timestamp, modifiers and delta, with its
        // position recomputed relative to the presenter's root visual.
        var root = scp.GetVisualRoot() as Visual;
        if (root == null)
            return;

        // Пересобираем событие: source = ScrollContentPresenter, тот же Pointer/координаты/дельта
        var forwarded = new PointerWheelEventArgs(
            scp,
            e.Pointer,
            root,
            e.GetPosition(root),
            e.Timestamp,
            e.Properties,
            e.KeyModifiers,
            e.Delta)
        {
            RoutedEvent = InputElement.PointerWheelChangedEvent,
            Handled = false
        };

        try
        {
            // The try/finally resets the per-thread flag even if a handler of the forwarded event
            // throws.
            _isForwarding = true;
            scp.RaiseEvent(forwarded);
        }
        finally
        {
            _isForwarding = false;
        }
    }
}
