/*
 * Shows that a warning raised through the module's notification service appears as a notification
 * card in the application's main window. The test installs a shown window as the desktop
 * lifetime's main window and removes it again in finally, so later headless tests do not inherit
 * it.
 */
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Notifications;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using ConfigurationEditor.Application.Services;

namespace ConfigurationEditor.Tests;

public sealed class NotificationServiceTests : IDisposable
{
    private readonly Host _host = new();

    [AvaloniaFact]
    public async Task TheFirstMessageAppearsInTheMainWindow()
    {
        var window = new Window();
        var desktop = (ClassicDesktopStyleApplicationLifetime)Avalonia.Application.Current!.ApplicationLifetime!;
        desktop.MainWindow = window;
        window.Show();
        try
        {
            _host.Module.Create<Resolved<INotificationService>>().Value.ShowWarning("Первое");

            // The card can appear after the call returns, so the test polls the window's visual
            // tree for a card whose notification has the warning's title.
            await Host.Until(() => window.GetVisualDescendants().OfType<NotificationCard>().Any(c => c.Content is Notification { Title: "Первое" }));
        }
        finally
        {
            desktop.MainWindow = null;
            window.Close();
        }
    }

    public void Dispose() => _host.Dispose();
}
