/*
 * Runs a command whenever a control loses focus, configured through the attached LostFocusCommand
 * property. Each change of the property detaches the LostFocus handler and reattaches it only for
 * a non-null command. This means the handler is never attached twice, and clearing the property
 * stops it.
 */
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace ConfigurationEditor.Infrastructure.Adapters.Behaviors;

public static class LostFocusBehavior
{
    public static readonly AttachedProperty<ICommand> LostFocusCommandProperty =
        AvaloniaProperty.RegisterAttached<Control, ICommand>("LostFocusCommand", typeof(LostFocusBehavior));

    static LostFocusBehavior()
    {
        LostFocusCommandProperty.Changed.Subscribe(new LostFocusCommandObserver());
    }

    private class LostFocusCommandObserver : IObserver<AvaloniaPropertyChangedEventArgs<ICommand>>
    {
        public void OnNext(AvaloniaPropertyChangedEventArgs<ICommand> e)
        {
            if (e.Sender is Control control)
            {
                control.LostFocus -= Control_LostFocus;
                if (e.NewValue.GetValueOrDefault() != null)
                {
                    control.LostFocus += Control_LostFocus;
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

    private static void Control_LostFocus(object? sender, RoutedEventArgs e)
    {
        if (sender is Control control)
        {
            // The command is looked up when focus leaves, so the currently bound command runs, and
            // it is executed with a null parameter only when CanExecute(null) returns true.
            var command = GetLostFocusCommand(control);
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
        }
    }

    public static void SetLostFocusCommand(Control element, ICommand value)
    {
        element.SetValue(LostFocusCommandProperty, value);
    }

    public static ICommand? GetLostFocusCommand(Control element)
    {
        return element.GetValue(LostFocusCommandProperty);
    }
}
