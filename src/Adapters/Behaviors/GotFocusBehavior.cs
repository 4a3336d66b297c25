/*
 * Runs a command whenever a control receives focus, configured through the attached
 * GotFocusCommand property. Each change of the property detaches the focus handler and reattaches
 * it only for a non-null command. This means the handler is never attached twice, and clearing the
 * property stops it.
 */
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace ConfigurationEditor.Infrastructure.Adapters.Behaviors;

public static class GotFocusBehavior
{
    public static readonly AttachedProperty<ICommand> GotFocusCommandProperty =
        AvaloniaProperty.RegisterAttached<Control, ICommand>("GotFocusCommand", typeof(GotFocusBehavior));

    static GotFocusBehavior()
    {
        GotFocusCommandProperty.Changed.Subscribe(new GotFocusCommandObserver());
    }

    private class GotFocusCommandObserver : IObserver<AvaloniaPropertyChangedEventArgs<ICommand>>
    {
        public void OnNext(AvaloniaPropertyChangedEventArgs<ICommand> e)
        {
            if (e.Sender is Control control)
            {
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

    private static void Control_GotFocus(object? sender, RoutedEventArgs e)
    {
        if (sender is Control control)
        {
            // The command is read at event time, so rebinding takes effect at once, and it is
            // executed with a null parameter only when CanExecute(null) returns true.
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

    public static ICommand? GetGotFocusCommand(Control element)
    {
        return element.GetValue(GotFocusCommandProperty);
    }
}
