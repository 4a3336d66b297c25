/*
 * Runs an ICommand stored on a control through an attached property each time that control
 * receives focus. The static constructor hands one observer every change of the property across
 * all controls; the observer attaches or detaches the focus handler per control, and the handler
 * looks up the command again when the event fires.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using System;
using System.Windows.Input;

namespace ConfigurationEditor.Infrastructure.Adapters.Behaviors;

/// <summary>
/// Der GotFocusBehavior etabliert ein attached Property, bei dem man eine aktion bei einem GotFocus ausführen kann.
/// Der Aufruf passiert immer bei jedem "GotFocus" Event.
/// </summary>
public static class GotFocusBehavior
{
    public static readonly AttachedProperty<ICommand> GotFocusCommandProperty =
        AvaloniaProperty.RegisterAttached<Control, ICommand>("GotFocusCommand", typeof(GotFocusBehavior));

    /// <summary>
    /// Runs on first use of the class, after the field initializer has registered the property, so
    /// the observer exists before any value can be set through the field.
    /// </summary>
    static GotFocusBehavior()
    {
        GotFocusCommandProperty.Changed.Subscribe(new GotFocusCommandObserver());
    }

    private static void Control_GotFocus(object? sender, RoutedEventArgs e)
    {
        if (sender is Control control)
        {
            // The command is read when the event fires, not taken from the change notification, so
            // a replaced command takes effect without re-subscribing; no parameter reaches
            // CanExecute or Execute.
            var command = GetGotFocusCommand(control);
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
        }
    }

    public static void SetGotFocusCommand(Control element, ICommand value)
    {
        element.SetValue(GotFocusCommandProperty, value);
    }

    public static ICommand GetGotFocusCommand(Control element)
    {
        return element.GetValue(GotFocusCommandProperty);
    }

    private class GotFocusCommandObserver : IObserver<AvaloniaPropertyChangedEventArgs<ICommand>>
    {
        public void OnNext(AvaloniaPropertyChangedEventArgs<ICommand> e)
        {
            if (e.Sender is Control control)
            {
                // Removing before adding keeps at most one subscription when the command is set
                // again; a null or cleared value stays detached.
                control.GotFocus -= Control_GotFocus;
                if (e.NewValue.GetValueOrDefault() != null)
                {
                    control.GotFocus += Control_GotFocus;
                }
            }
        }

        public void OnError(Exception error)
        {
        }

        public void OnCompleted()
        {
        }
    }
}
