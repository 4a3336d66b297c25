/*
 * Every public Show method funnels into one private Show, which queues the work on the UI thread.
 * There it resolves a notification manager for the desktop main window and displays the message.
 * The manager is looked up or created on first use and cached in a field. While no main window
 * exists, nothing is cached and the message is dropped, so each later call tries again.
 */
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Notifications;
using Avalonia.Styling;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ConfigurationEditor.Application.Services;

namespace ConfigurationEditor.Infrastructure.Services
{
    internal class NotificationService : INotificationService
    {
        /// <summary>
        /// Stays null until a desktop main window is available and is never reset after that.
        /// </summary>
        private WindowNotificationManager? _manager;

        public void ShowSuccess(string title)
        {
            this.Show(title, null, NotificationType.Success);
        }

        public void ShowError(string title, string? details = null)
        {
            this.Show(title, details, NotificationType.Error);
        }

        public void ShowInfo(string title, string? details = null)
        {
            this.Show(title, details, NotificationType.Information);
        }

        public void ShowWarning(string title, string? details = null)
        {
            this.Show(title, details, NotificationType.Warning);
        }

        private void Show(string title, string? details, NotificationType type)
        {
            // Post queues without waiting, so callers on any thread return at once, and the
            // visual-tree work below runs on the UI thread.
            Dispatcher.UIThread.Post(() =>
            {
                this.EnsureManager();

                // The null-conditional call silently drops the message when EnsureManager found no
                // main window.
                this._manager?.Show(new Notification(title, details, type));
            });
        }

        private void EnsureManager()
        {
            if (this._manager is not null)
            {
                return;
            }

            // Matches only a desktop lifetime whose MainWindow is non-null.
            if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime { MainWindow: { } mainWindow })
            {
                return;
            }

            // Reuses a manager already in the window's tree before adding a second one. A new manager
            // gets its template at once, since Show drops a message until the template is applied.
            this._manager = this.FindExisting(mainWindow) ?? this.CreateManager(mainWindow);
            this._manager.ApplyTemplate();
        }

        private WindowNotificationManager CreateManager(TopLevel topLevel)
        {
            return new WindowNotificationManager(topLevel)
            {
                Position = NotificationPosition.BottomRight,
                MaxItems = 3
            };
        }

        private WindowNotificationManager? FindExisting(TopLevel topLevel)
        {
            return SearchForNotificationManager(topLevel);
        }

        private static WindowNotificationManager? SearchForNotificationManager(Avalonia.Visual visual)
        {
            // Depth-first, pre-order search that returns the first manager found and does not look
            // inside it.
            foreach (var child in visual.GetVisualChildren())
            {
                if (child is WindowNotificationManager wnm)
                {
                    return wnm;
                }

                var inner = SearchForNotificationManager(child);
                if (inner != null)
                {
                    return inner;
                }
            }

            return null;
        }
    }
}
