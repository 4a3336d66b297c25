namespace ConfigurationEditor.Application.Domain;

/// <summary>
/// Компонент проекта, который редактирует модуль.
/// </summary>
public interface IAggregate
{
    Guid ComponentUId { get; }

    string InstanceName { get; }

    /// <summary>
    /// Независимая копия компонента.
    /// </summary>
    IAggregate GetSnapshot();

    /// <summary>
    /// True, если компонент совпадает с другим по содержимому.
    /// </summary>
    bool CompareWith(IAggregate other);
}
