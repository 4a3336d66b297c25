namespace ConfigurationEditor.Infrastructure.Adapters;

/// <summary>
/// Создаёт модели представления со всеми их зависимостями.
/// </summary>
public interface IViewModelFactory
{
    T Create<T>() where T : class;
}
