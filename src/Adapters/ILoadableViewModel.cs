namespace ConfigurationEditor.Infrastructure.Adapters;

/// <summary>
/// Модель представления, заполняемая из модели.
/// </summary>
public interface ILoadableViewModel<in T>
{
    void Load(T model);
}
