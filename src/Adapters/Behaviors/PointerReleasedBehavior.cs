/*
 * Invokes an ICommand kept in an attached property every time a pointer is released over its
 * control. The static constructor subscribes a single observer to all changes of the property; for
 * each control it detaches and, when the new command is non-null, reattaches the release handler,
 * which then fetches and runs the current command.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using System;
using System.Windows.Input;

namespace ConfigurationEditor.Infrastructure.Adapters.Behaviors;

/// <summary>
/// Der PointerReleasedBehavior etabliert ein attached Property, bei dem man eine aktion bei einem PointerReleased ausführen kann.
/// Der Aufruf passiert immer bei jedem "PointerReleased" Event.
/// </summary>
public static class PointerReleasedBehavior
{
    public static readonly AttachedProperty<ICommand> PointerReleasedCommandProperty =
        AvaloniaProperty.RegisterAttached<Control, ICommand>("PointerReleasedCommand", typeof(PointerReleasedBehavior));

    static PointerReleasedBehavior()
    {
        PointerReleasedCommandProperty.Changed.Subscribe(new PointerReleasedCommandObserver());
    }

    /// <summary>
    /// Takes the base RoutedEventArgs and never reads it, so the pointer, button and position of
    /// the release have no influence on the command.
    /// </summary>
    private static void Control_PointerReleased(object? sender, RoutedEventArgs e)
    {
        if (sender is Control control)
        {
            var command = GetPointerReleasedCommand(control);
            // CanExecute is asked with a null parameter, so a command that needs a parameter is
            // skipped or receives null.
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
        }
    }

    public static void SetPointerReleasedCommand(Control element, ICommand value)
    {
        element.SetValue(PointerReleasedCommandProperty, value);
    }

    public static ICommand GetPointerReleasedCommand(Control element)
    {
        return element.GetValue(PointerReleasedCommandProperty);
    }
    
    private class PointerReleasedCommandObserver : IObserver<AvaloniaPropertyChangedEventArgs<ICommand>>
    {
        public void OnNext(AvaloniaPropertyChangedEventArgs<ICommand> e)
        {
            if (e.Sender is Control control)
            {
                // Detaching before attaching keeps a control at one subscription however often the
                // command changes; a null value turns the behavior off for that control.
                control.PointerReleased -= Control_PointerReleased;
                if (e.NewValue.GetValueOrDefault() != null)
                {
                    control.PointerReleased += Control_PointerReleased;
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
