using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;

namespace ConfigurationEditor.Infrastructure.Adapters.Behaviors;

/// <summary>
/// Attached switch for ComboBox. When it is true, the wheel over a closed ComboBox never changes
/// the selection, and its delta is passed to the nearest enclosing ScrollContentPresenter.
/// </summary>
public static class ComboBoxScrollBehavior
{
    public static readonly AttachedProperty<bool> DisableWheelSelectionProperty =
        AvaloniaProperty.RegisterAttached<ComboBox, bool>(
            "DisableWheelSelection", typeof(ComboBoxScrollBehavior), false);

    static ComboBoxScrollBehavior()
    {
        // One observer handles value changes on every ComboBox. Nothing is wired until this
        // property is set on an instance.
        DisableWheelSelectionProperty.Changed.Subscribe(new DisableWheelObserver());
    }

    public static void SetDisableWheelSelection(ComboBox element, bool value)
    {
        element.SetValue(DisableWheelSelectionProperty, value);
    }

    public static bool GetDisableWheelSelection(ComboBox element)
    {
        return element.GetValue(DisableWheelSelectionProperty);
    }

    private class DisableWheelObserver : IObserver<AvaloniaPropertyChangedEventArgs<bool>>
    {
        public void OnNext(AvaloniaPropertyChangedEventArgs<bool> e)
        {
            if (e.Sender is not ComboBox cb) return;

            // Der Handler reagiert auch auf Handled=true. Vorherigen Handler zuerst entfernen,
            // um doppelte Registrierung beim Wiederholen zu vermeiden.
            cb.RemoveHandler(InputElement.PointerWheelChangedEvent, OnWheelChanged);
            // False or a cleared value leaves the handler removed.
            if (e.NewValue.GetValueOrDefault())
            {
                cb.AddHandler(InputElement.PointerWheelChangedEvent, OnWheelChanged,
                    RoutingStrategies.Tunnel, handledEventsToo: true);
            }
        }

        public void OnError(Exception error) { }
        public void OnCompleted() { }
    }

    private static void OnWheelChanged(object? sender, PointerWheelEventArgs e)
    {
        // While the drop-down is open, the wheel is left alone so the open list can scroll.
        if (sender is not ComboBox comboBox || comboBox.IsDropDownOpen) return;

        // Das Event wird immer als behandelt markiert. Bereits behandelte Events
        // werden nicht weitergeleitet.
        bool wasHandled = e.Handled;
        e.Handled = true;
        // A purely horizontal wheel (Y delta 0) is swallowed and not forwarded.
        if (wasHandled || e.Delta.Y == 0) return;

        // Erstes ScrollViewer/ScrollContentPresenter der ComboBox im visuellen Baum. Zuerst den
        // visuellen Elternbaum aufsteigen; ist dort kein Elternteil, wird an derselben Stelle
        // der logische Baum verwendet (portierter Overlay hängt visuell im PopupRoot).
        ScrollContentPresenter? presenter = FindScrollTarget(comboBox);

        // With no enclosing presenter, or one not attached to a visual root, the wheel step is
        // swallowed and dropped.
        if (presenter?.GetVisualRoot() is not Visual root) return;

        // Das Wheel-Event für den Scroll-Container neu erzeugen und ihn direkt raisen
        // (Tunneling + Bubbling).
        var forwarded = new PointerWheelEventArgs(
            presenter,
            e.Pointer,
            root,
            e.GetPosition(root),
            e.Timestamp,
            new PointerPointProperties(),
            e.KeyModifiers,
            e.Delta)
        { RoutedEvent = InputElement.PointerWheelChangedEvent };

        // The event is raised on an ancestor, so it bubbles upward from there and never reaches
        // this ComboBox's handler again.
        presenter.RaiseEvent(forwarded);
    }

    /// <summary>
    /// Sucht den Scroll-ContentPresenter der ComboBox. Erst die visuelle Hierarchie nach oben,
    /// dann – falls kein visuelles Elternteil existiert, z. B. weil der portierte Overlay-Inhalt visuell zum
    /// PopupRoot gehört – die logische Hierarchie.
    /// </summary>
    private static ScrollContentPresenter? FindScrollTarget(Visual? start)
    {
        // Only ancestors are searched, starting above the ComboBox itself. Null means nothing gets
        // forwarded.
        Visual? current = start?.GetVisualParent();
        while (current != null)
        {
            if (current is ScrollContentPresenter presenter)
                return presenter;

            if (current.GetVisualParent() is { } visualParent)
            {
                current = visualParent;
                continue;
            }

            // Only when the visual chain ends is the logical parent used, and only if it is a
            // Visual.
            if (current is ILogical logical && logical.LogicalParent is Visual logicalParent)
                current = logicalParent;
            else
                break;
        }

        return null;
    }
}
