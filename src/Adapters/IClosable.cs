namespace ConfigurationEditor.Infrastructure.Adapters;

/// <summary>
/// Объект, которому нужно освободить ресурсы при закрытии вкладки.
/// </summary>
public interface IClosable
{
    void OnClosing();
}
