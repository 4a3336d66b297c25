namespace ConfigurationEditor.Infrastructure.Adapters.ViewModels;

/// <summary>
/// Представление вкладки устройства: дерево параметров или настройка подключения.
/// </summary>
public enum ViewSelectorId
{
    Tree,
    ConnectionSetup
}
