using System.Collections.Concurrent;
using AgentModel.Contract;
using ConfigurationEditor.Application.Domain;
using ConfigurationEditor.Application.Properties;
using ConfigurationEditor.Application.Services.DeviceOfflineInfo;
using ConfigurationEditor.DeviceCommunication;
using ConfigurationEditor.Messages.CommandResults;
using ConfigurationEditor.Messages.Commands;
using ConfigurationEditor.Messages.Messages;

namespace ConfigurationEditor.Application.Controllers;

/// <summary>
/// Устройства проекта. Для каждого хранит сохранённое состояние, к которому возвращает откат.
/// </summary>
public class DeviceController : IDomainController
{
    private readonly ConcurrentDictionary<Guid, DeviceAggregate> _devices = new();
    private readonly ConcurrentDictionary<Guid, DeviceAggregate> _saved = new();
    private readonly IDeviceOfflineInfoService _offlineInfoService;
    private readonly IAgent<object> _messageBus;

    public DeviceController(IDeviceOfflineInfoService offlineInfoService, IAgent<object> messageBus)
    {
        _offlineInfoService = offlineInfoService;
        _messageBus = messageBus;
    }

    public event Action<Guid>? ComponentSaved;

    public event Action<Guid>? ComponentRenamed;

    public event Action<Guid>? ComponentLoaded;

    public IAggregate? Find(Guid componentUId) => _devices.GetValueOrDefault(componentUId);

    /// <summary>
    /// Устройство проекта с этим заводским номером.
    /// </summary>
    public DeviceAggregate? FindDevice(string factoryNumber)
        => _devices.Values.FirstOrDefault(d => !string.IsNullOrEmpty(d.FactoryNumber) && d.FactoryNumber == factoryNumber);

    /// <summary>
    /// Добавляет устройство из каталога с параметрами из его файла и сообщает о нём редактору.
    /// </summary>
    public DeviceAggregate AddOfflineDevice(DeviceParameters parameters, string deviceName)
    {
        var device = Register(Guid.NewGuid(), deviceName, parameters);
        _messageBus.Send(new DeviceComponentAddedMessage(device.ComponentUId, device.InstanceName, device.GetFactoryName()));
        return device;
    }

    /// <summary>
    /// Добавляет найденные в сети устройства, кроме тех, чей заводской номер уже есть в проекте.
    /// Параметры берутся из конфигурации устройства, иначе из файла параметров каталога; без них
    /// устройство добавляется с неполными данными, и конфигурацию загрузит его вкладка.
    /// </summary>
    public Task<AddDevicesResult> AddOnlineDevices(IEnumerable<DeviceInfo?> devices)
    {
        var alreadyExisted = new List<DeviceInfo>();
        foreach (var info in devices.OfType<DeviceInfo>())
        {
            if (FindDevice(info.FactoryNumber) is not null)
            {
                alreadyExisted.Add(info);
                continue;
            }

            var template = GetDeviceTemplate(info);
            var parameters = info.Parameters ?? (template is null ? null : _offlineInfoService.ReadDeviceParameters(template.PrgFilePath));
            var device = Register(Guid.NewGuid(), info.Name, parameters);
            device.FillWithDeviceInfo(info);
            _saved[device.ComponentUId] = (DeviceAggregate)device.GetSnapshot();
            _messageBus.Send(new DeviceComponentAddedMessage(device.ComponentUId, device.InstanceName, device.GetFactoryName()));
        }

        return Task.FromResult(new AddDevicesResult(alreadyExisted));
    }

    public AddNewDeviceResult AddNewDevice(AddNewDeviceCommand command)
    {
        var device = Register(command.CorrelationId, command.DeviceName, null);
        return new AddNewDeviceResult
        {
            CorrelationId = command.CorrelationId,
            DeviceName = device.InstanceName,
            FactoryName = device.GetFactoryName()
        };
    }

    public void Open(OpenDeviceFromFileCommand command)
    {
        var parameters = DeviceParameters.FromJson(File.ReadAllText(command.FilePath))
                         ?? throw new InvalidDataException(command.FilePath);
        Register(command.CorrelationId, parameters.DeviceName, parameters);
    }

    public void Reset()
    {
        foreach (var id in _devices.Keys)
        {
            Remove(id);
        }
    }

    public void Save(Guid componentUId)
    {
        _saved[componentUId] = (DeviceAggregate)GetDevice(componentUId).GetSnapshot();
        ComponentSaved?.Invoke(componentUId);
    }

    public void Rollback(Guid componentUId)
    {
        GetDevice(componentUId).RestoreFrom(_saved[componentUId]);
        ComponentLoaded?.Invoke(componentUId);
    }

    public void Remove(Guid componentUId)
    {
        _saved.TryRemove(componentUId, out _);
        if (_devices.TryRemove(componentUId, out var device))
        {
            device.Dispose();
        }
    }

    public string GetTagMapQuery(Guid componentUId)
        => string.Join(Environment.NewLine, GetDevice(componentUId).Parameters?.AllParameters()
               .Select(p => $"{p.ModbusInfo.Address};{p.ModbusInfo.SizeBytes};{p.Name}") ?? []);

    /// <summary>
    /// Шаблон устройства из каталога: та же модель и версия прошивки.
    /// </summary>
    public DeviceInfo? GetDeviceTemplate(DeviceInfo info) => GetDeviceTemplate(info.Name, info.FirmwareVersion, info.Algorithm);

    public DeviceInfo? GetDeviceTemplate(string name, string firmwareVersion, Algorithm algorithm)
        => _offlineInfoService.ReadFileInfo()?
               .SelectMany(c => c.DeviceNames).SelectMany(m => m.DeviceVersions)
               .FirstOrDefault(v => algorithm.IsValid && v.Algorithm.IsValid
                   ? v.Algorithm.Name == algorithm.Name && v.Algorithm.Version == algorithm.Version
                   : v.Name == name && v.FirmwareVersion == firmwareVersion);

    private DeviceAggregate Register(Guid componentUId, string name, DeviceParameters? parameters)
    {
        var device = new DeviceAggregate(componentUId, name)
        {
            Name = parameters?.DeviceName ?? name,
            FirmwareVersion = parameters?.FirmwareVersion ?? string.Empty,
            Algorithm = parameters?.Algorithm ?? new Algorithm(),
            Parameters = parameters
        };
        _devices[componentUId] = device;
        _saved[componentUId] = (DeviceAggregate)device.GetSnapshot();
        return device;
    }

    private DeviceAggregate GetDevice(Guid componentUId)
        => _devices.GetValueOrDefault(componentUId)
           ?? throw new InvalidOperationException(string.Format(ExceptionMessages.ComponentNotFound, componentUId));
}
