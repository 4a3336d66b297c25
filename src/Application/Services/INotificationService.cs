namespace ConfigurationEditor.Application.Services;

/// <summary>
/// Всплывающие уведомления пользователю.
/// </summary>
public interface INotificationService
{
    void ShowSuccess(string title);

    void ShowError(string title, string? details = null);

    void ShowInfo(string title, string? details = null);

    void ShowWarning(string title, string? details = null);
}
