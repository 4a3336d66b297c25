using ConfigurationEditor.Application.Domain;
using ConfigurationEditor.Messages.CommandResults;
using ConfigurationEditor.Messages.Commands;

namespace ConfigurationEditor.Application.Controllers;

/// <summary>
/// Компоненты проекта, которыми управляет модуль, и команды редактора над ними.
/// </summary>
public interface IDomainController
{
    event Action<Guid>? ComponentSaved;

    event Action<Guid>? ComponentRenamed;

    event Action<Guid>? ComponentLoaded;

    IAggregate? Find(Guid componentUId);

    AddNewDeviceResult AddNewDevice(AddNewDeviceCommand command);

    /// <summary>
    /// Открывает устройство из файла и регистрирует его под CorrelationId команды.
    /// </summary>
    void Open(OpenDeviceFromFileCommand command);

    void Reset();

    void Save(Guid componentUId);

    void Rollback(Guid componentUId);

    void Remove(Guid componentUId);

    string GetTagMapQuery(Guid componentUId);
}
