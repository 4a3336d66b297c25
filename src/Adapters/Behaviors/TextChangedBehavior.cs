/*
 * Runs an ICommand from an attached property on every text change of a TextBox. A single observer,
 * subscribed in the static constructor, receives every change of the property and attaches or
 * detaches the TextChanged handler; the handler reads the command from the TextBox when the text
 * changes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using System;
using System.Windows.Input;

namespace ConfigurationEditor.Infrastructure.Adapters.Behaviors;

/// <summary>
/// Der TextChangedBehavior etabliert ein attached Property, bei dem man eine aktion bei einem TextChanged ausführen kann.
/// Der Aufruf passiert immer bei jedem "TextChanged" Event einer TextBox.
/// </summary>
public static class TextChangedBehavior
{
    public static readonly AttachedProperty<ICommand> TextChangedCommandProperty =
        AvaloniaProperty.RegisterAttached<Control, ICommand>("TextChangedCommand", typeof(TextChangedBehavior));

    static TextChangedBehavior()
    {
        TextChangedCommandProperty.Changed.Subscribe(new TextChangedCommandObserver());
    }

    /// <summary>
    /// The sender check repeats the TextBox restriction of the observer, so only controls the
    /// observer wired up ever run a command.
    /// </summary>
    private static void Control_TextChanged(object? sender, RoutedEventArgs e)
    {
        if (sender is TextBox control)
        {
            var command = GetTextChangedCommand(control);
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
        }
    }

    /// <summary>
    /// Accepts any Control, but on a control that is not a TextBox the value is only stored and
    /// never triggers anything.
    /// </summary>
    public static void SetTextChangedCommand(Control element, ICommand value)
    {
        element.SetValue(TextChangedCommandProperty, value);
    }

    public static ICommand GetTextChangedCommand(Control element)
    {
        return element.GetValue(TextChangedCommandProperty);
    }
    
    private class TextChangedCommandObserver : IObserver<AvaloniaPropertyChangedEventArgs<ICommand>>
    {
        public void OnNext(AvaloniaPropertyChangedEventArgs<ICommand> e)
        {
            // Only TextBox senders are wired; other controls carrying the property are left
            // unchanged.
            if (e.Sender is TextBox control)
            {
                // Removing first prevents a duplicate handler when a new command replaces an old
                // one; a null value leaves the TextBox unsubscribed.
                control.TextChanged -= Control_TextChanged;
                if (e.NewValue.GetValueOrDefault() != null)
                {
                    control.TextChanged += Control_TextChanged;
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
