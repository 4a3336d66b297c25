namespace ConfigurationEditor.Application.Messages;

/// <summary>
/// Сообщение для менеджера презентеров.
/// </summary>
public interface IPresenterManagerMessage
{
}
