/*
 * Executes an ICommand held in an attached property whenever its control loses focus. One
 * observer, subscribed in the static constructor, receives the property's changes for every
 * control and wires the LostFocus handler on or off; the handler fetches the command from the
 * control at the moment focus leaves.
 */
using Avalonia;
using Avalonia.Interactivity;
using System;
using System.Windows.Input;
using Avalonia.Controls;

namespace ConfigurationEditor.Infrastructure.Adapters.Behaviors
{
    /// <summary>
    /// Der LostFocusBehavior etabliert ein attached Property, bei dem man eine aktion bei einem LostFocus ausführen kann.
    /// Der Aufruf passiert immer bei jedem "Leave" Event.
    /// </summary>
    public static class LostFocusBehavior
    {
        /// <summary>
        /// Registered without an explicit default, so the value is null until set and no handler is
        /// attached before then.
        /// </summary>
        public static readonly AttachedProperty<ICommand> LostFocusCommandProperty =
            AvaloniaProperty.RegisterAttached<Control, ICommand>("LostFocusCommand", typeof(LostFocusBehavior));

        static LostFocusBehavior()
        {
            LostFocusCommandProperty.Changed.Subscribe(new LostFocusCommandObserver());
        }

        private static void Control_LostFocus(object? sender, RoutedEventArgs e)
        {
            if (sender is Control control)
            {
                // Looked up on each event, so the latest command set on the control is the one
                // run, with a null parameter.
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

        public static ICommand GetLostFocusCommand(Control element)
        {
            return element.GetValue(LostFocusCommandProperty);
        }
        
        private class LostFocusCommandObserver : IObserver<AvaloniaPropertyChangedEventArgs<ICommand>>
        {
            public void OnNext(AvaloniaPropertyChangedEventArgs<ICommand> e)
            {
                if (e.Sender is Control control)
                {
                    // Unsubscribing first means a second non-null value does not add a second
                    // handler, and a null value, or a cleared one that GetValueOrDefault turns
                    // into null, simply leaves the control without the handler.
                    control.LostFocus -= Control_LostFocus;
                    if (e.NewValue.GetValueOrDefault() != null)
                    {
                        control.LostFocus += Control_LostFocus;
                    }
                }
            }

            /// <summary>
            /// Errors and completion from the change stream are ignored; only OnNext does work.
            /// </summary>
            public void OnError(Exception error)
            {
            }

            public void OnCompleted()
            {
            }
        }
    }
}
