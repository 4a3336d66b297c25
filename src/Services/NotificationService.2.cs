/*
 * Shows toast notifications of four kinds by queuing each request onto the Avalonia UI thread.
 * There, the first request finds the desktop main window and reuses a notification manager already
 * in its visual tree or creates one, caching it for later calls. Until a main window exists,
 * requests are dropped and the lookup is retried next time.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Notifications;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ConfigurationEditor.InterfaceBase.Services;

namespace ConfigurationEditor.Infrastructure.Services
{
    /// <summary>
    /// Сервис для отображения уведомлений (toast-уведомлений) в приложении.
    /// Основан на Avalonia.Controls.Notifications.WindowNotificationManager.
    /// </summary>
    internal class NotificationService : INotificationService
    {
        /// <summary>
        /// Set only from the UI-thread callback in Show and then reused; null means no main window
        /// has been found yet.
        /// </summary>
        private WindowNotificationManager? _manager;

        /// <inheritdoc />
        public void ShowSuccess(string title) => Show(title, null, NotificationType.Success);

        /// <inheritdoc />
        public void ShowError(string title, string? details = null) => Show(title, details, NotificationType.Error);

        /// <inheritdoc />
        public void ShowInfo(string title, string? details = null) => Show(title, details, NotificationType.Information);

        /// <inheritdoc />
        public void ShowWarning(string title, string? details = null) => Show(title, details, NotificationType.Warning);

        /// <summary>
        /// Post queues the work, so callers on any thread return at once, and notifications appear
        /// in the order they were posted.
        /// </summary>
        private void Show(string title, string? details, NotificationType type) => Dispatcher.UIThread.Post(() =>
                                                                              {
                                                                                  EnsureManager();
                                                                                  _manager?.Show(new Notification(title, details, type));
                                                                              });

        private void EnsureManager()
        {
            if (_manager != null)
                return;

            // Only a classic desktop lifetime supplies a main window; under any other lifetime
            // this is null and nothing is shown.
            var topLevel = (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
            if (topLevel == null)
                return;

            _manager = FindExisting(topLevel) ?? CreateManager(topLevel);
        }

        /// <summary>
        /// MaxItems of 3 caps how many toasts are visible together in the bottom-right corner.
        /// </summary>
        private WindowNotificationManager CreateManager(TopLevel topLevel) => new(topLevel)
        {
            Position = NotificationPosition.BottomRight,
            MaxItems = 3,
        };

        private WindowNotificationManager? FindExisting(TopLevel topLevel) => FindManagerInChildren(topLevel);

        /// <summary>
        /// Depth-first pre-order search: each child is tested before its descendants, and the first
        /// manager met wins; a null input or no match gives null.
        /// </summary>
        internal static WindowNotificationManager? FindManagerInChildren(Visual? visual)
        {
            if (visual is null)
                return null;

            foreach (var child in visual.GetVisualChildren())
            {
                if (child is WindowNotificationManager manager)
                    return manager;

                var found = FindManagerInChildren(child);
                if (found != null)
                    return found;
            }

            return null;
        }
    }
}
