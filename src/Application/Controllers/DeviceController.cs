/*
 * Keeps the project's devices in three concurrent maps keyed by component id: the live aggregate,
 * the saved snapshot that Rollback restores, and, for a connected device, a DeviceService that
 * talks to the hardware. Every way of adding a device goes through Register, which stores the
 * device together with its first snapshot, so a new device can be rolled back from the start.
 * Status events from each DeviceService and the controller's own notices both leave through
 * DeviceStatusChanged, while additions and prepared-value changes go to the message bus. Read,
 * write, load, reboot and polling start return Failed when the device has no service.
 */
using System.Collections.Concurrent;
using AgentModel.Contract;
using ConfigurationEditor.Application.Domain;
using ConfigurationEditor.Application.Properties;
using ConfigurationEditor.Application.Services.DeviceManaging;
using ConfigurationEditor.Application.Services.DeviceOfflineInfo;
using ConfigurationEditor.Application.Services.DeviceOperations;
using ConfigurationEditor.DeviceCommunication;
using ConfigurationEditor.Messages.CommandResults;
using ConfigurationEditor.Messages.Commands;
using ConfigurationEditor.Messages.Messages;

namespace ConfigurationEditor.Application.Controllers;

/// <summary>
/// Устройства проекта. Для каждого хранит сохранённое состояние, к которому возвращает откат, а для
/// подключённого — службу связи с физическим устройством.
/// </summary>
public class DeviceController : IDomainController, IDisposable
{
    /// <summary>
    /// Live aggregates that the editor changes; Find returns null for an unknown id, while
    /// GetDevice throws.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, DeviceAggregate> _devices = new();
    /// <summary>
    /// Snapshots taken by Register, Save and AddOnlineDevices. Rollback copies them back without
    /// changing them, so the same saved state can be restored any number of times.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, DeviceAggregate> _saved = new();
    /// <summary>
    /// Holds an entry only between ConnectToDevice and DisconnectFromDevice. Each entry runs its
    /// own ping loop until it is disposed.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, DeviceService> _services = new();
    private readonly IDeviceOfflineInfoService _offlineInfoService;
    private readonly IAgent<object> _messageBus;
    /// <summary>
    /// Passed to every DeviceService this controller creates; the controller itself makes no
    /// gateway calls.
    /// </summary>
    private readonly IDeviceGateway _gateway;

    public DeviceController(IDeviceOfflineInfoService offlineInfoService, IAgent<object> messageBus, IDeviceGateway gateway)
    {
        _offlineInfoService = offlineInfoService;
        _messageBus = messageBus;
        _gateway = gateway;
    }

    /// <summary>
    /// Событие подключённого устройства; может возникать не в потоке интерфейса.
    /// </summary>
    public event Action<Guid, DeviceEvent, DeviceParameters?>? DeviceStatusChanged;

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
        // Register has already taken the first snapshot, so Rollback returns to the catalogue
        // parameters. No connection is opened for an offline device.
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
        // Null entries are dropped by OfType. Devices whose factory number is already taken are
        // collected here and returned instead of being added.
        var alreadyExisted = new List<DeviceInfo>();
        foreach (var info in devices.OfType<DeviceInfo>())
        {
            // FindDevice skips devices with an empty factory number, so a found device with an
            // empty number is never treated as existing. A second entry with the same number in
            // one batch is reported as existing, because the first one is registered before the
            // loop reaches it.
            if (FindDevice(info.FactoryNumber) is not null)
            {
                alreadyExisted.Add(info);
                continue;
            }

            var template = GetDeviceTemplate(info);
            // The order of choice is: parameters read from the device, then the catalogue file of
            // the matching template, then null. With null, IncompleteData stays true and
            // ConnectToDevice leaves IsReady false.
            var parameters = info.Parameters ?? (template is null ? null : _offlineInfoService.ReadDeviceParameters(template.PrgFilePath));
            var device = Register(Guid.NewGuid(), info.Name, parameters);
            device.FillWithDeviceInfo(info);
            // Register saved the state before FillWithDeviceInfo ran. The snapshot is taken again
            // so that Rollback keeps the factory number, address and connection type.
            _saved[device.ComponentUId] = (DeviceAggregate)device.GetSnapshot();
            // Starts the ping loop; online and ping events may arrive before the added message is
            // sent.
            ConnectToDevice(device.ComponentUId);
            _messageBus.Send(new DeviceComponentAddedMessage(device.ComponentUId, device.InstanceName, device.GetFactoryName()));
        }

        // All the work above is synchronous; the result is only wrapped in a finished task.
        return Task.FromResult(new AddDevicesResult(alreadyExisted));
    }

    public AddNewDeviceResult AddNewDevice(AddNewDeviceCommand command)
    {
        // The command's CorrelationId becomes the component id. With no parameters, the name from
        // the command is both the instance name and the factory name, and the device has
        // incomplete data.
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
        // When FromJson returns null, the file path is the exception message.
        var parameters = DeviceParameters.FromJson(File.ReadAllText(command.FilePath))
                         ?? throw new InvalidDataException(command.FilePath);
        // The device name stored in the file becomes the instance name. No connection is opened.
        Register(command.CorrelationId, parameters.DeviceName, parameters);
    }

    public void Reset()
    {
        // ConcurrentDictionary.Keys returns a copy of the keys, so removing entries inside the
        // loop is allowed.
        foreach (var id in _devices.Keys)
        {
            Remove(id);
        }
    }

    public void Save(Guid componentUId)
    {
        // GetDevice throws for an unknown id. The snapshot is an independent copy, so later edits
        // leave the saved state unchanged.
        _saved[componentUId] = (DeviceAggregate)GetDevice(componentUId).GetSnapshot();
        ComponentSaved?.Invoke(componentUId);
    }

    public void Rollback(Guid componentUId)
    {
        // RestoreFrom copies the snapshot again, so the entry in _saved stays independent of the
        // live device. Listeners then get ComponentLoaded, followed by Updated with no data.
        GetDevice(componentUId).RestoreFrom(_saved[componentUId]);
        ComponentLoaded?.Invoke(componentUId);
        RaiseDeviceStatusChanged(componentUId, DeviceEvent.Updated, null);
    }

    public void Remove(Guid componentUId)
    {
        // The service is closed without notice, so no offline or disconnected events are raised
        // for a removed device.
        DisconnectFromDevice(componentUId, false);
        _saved.TryRemove(componentUId, out _);
        if (_devices.TryRemove(componentUId, out var device))
        {
            device.Dispose();
        }
    }

    /// <summary>
    /// Builds one line per parameter in the form address;size;name. For example, a parameter at
    /// address 100 with 2 bytes named Temp gives "100;2;Temp". A device without parameters gives an
    /// empty string.
    /// </summary>
    public string GetTagMapQuery(Guid componentUId)
        => string.Join(Environment.NewLine, GetDevice(componentUId).Parameters?.AllParameters()
               .Select(p => $"{p.ModbusInfo.Address};{p.ModbusInfo.SizeBytes};{p.Name}") ?? []);

    /// <summary>
    /// Шаблон устройства из каталога: та же модель и версия прошивки.
    /// </summary>
    public DeviceInfo? GetDeviceTemplate(DeviceInfo info) => GetDeviceTemplate(info.Name, info.FirmwareVersion, info.Algorithm);

    /// <summary>
    /// When both algorithms are valid, the algorithm name and version must match; otherwise the
    /// device name and firmware version must match. The first match across all catalogues wins. The
    /// result is null when there is no file info or no match.
    /// </summary>
    public DeviceInfo? GetDeviceTemplate(string name, string firmwareVersion, Algorithm algorithm)
        => _offlineInfoService.ReadFileInfo()?
               .SelectMany(c => c.DeviceNames).SelectMany(m => m.DeviceVersions)
               .FirstOrDefault(v => algorithm.IsValid && v.Algorithm.IsValid
                   ? v.Algorithm.Name == algorithm.Name && v.Algorithm.Version == algorithm.Version
                   : v.Name == name && v.FirmwareVersion == firmwareVersion);

    /// <summary>
    /// Returns the interface. The operations below need the concrete DeviceService and treat any
    /// other result as having no service.
    /// </summary>
    public IDeviceService? GetDeviceService(Guid componentUId) => _services.GetValueOrDefault(componentUId);

    /// <summary>
    /// Подключается к физическому устройству, с которым связано устройство проекта: по IP-адресу или
    /// через USB-порт. Устройство на связи, пока отвечает.
    /// </summary>
    public void ConnectToDevice(Guid componentUId)
    {
        var device = GetDevice(componentUId);
        // Disposes any previous service first, without events, so each device has at most one ping
        // loop.
        DisconnectFromDevice(componentUId, false);
        // A device without parameters is not ready yet; LoadDeviceConfigAsync sets IsReady once
        // the configuration is loaded.
        device.IsReady = !device.IncompleteData;
        // Every connection type other than Usb is treated as TCP and uses the IP address.
        var usb = device.ConnectionType == ConnectionType.Usb;
        _services[componentUId] = new DeviceService(componentUId, usb ? ConnectionType.Usb : ConnectionType.Tcp,
            usb ? device.SerialPort : device.IpAddress, _gateway, RaiseDeviceStatusChanged);
    }

    /// <summary>
    /// Отключается от физического устройства; с notify сообщает, что оно вне связи и отключено.
    /// </summary>
    public void DisconnectFromDevice(Guid componentUId, bool notify)
    {
        // Without a service nothing happens: even with notify set, no events are raised.
        if (!_services.TryRemove(componentUId, out var service))
            return;

        service.Dispose();
        if (notify)
        {
            // Listeners get DeviceOffline first and then Disconnected.
            RaiseDeviceStatusChanged(componentUId, DeviceEvent.DeviceOffline, null);
            RaiseDeviceStatusChanged(componentUId, DeviceEvent.Disconnected, null);
        }
    }

    /// <summary>
    /// Загружает конфигурацию с устройства в устройство проекта, у которого её не было, и сохраняет его.
    /// </summary>
    public async Task<(OperationResult Result, DeviceParameters? Data)> LoadDeviceConfigAsync(Guid componentUId, CancellationToken ct)
    {
        // Without a service, no loading events are raised at all.
        if (GetDeviceService(componentUId) is not DeviceService service)
            return (OperationResult.Failed, null);

        RaiseDeviceStatusChanged(componentUId, DeviceEvent.ConfigurationLoadingStarted, null);
        // Runs in the service's queue behind any operation that is already running.
        var (result, data) = await service.ReadConfigurationAsync(DeviceOperationType.ConfigurationLoading, ct);
        if (result == OperationResult.Success)
        {
            var device = GetDevice(componentUId);
            // Replaces the parameters completely. Save then makes them the rollback state and
            // raises ComponentSaved.
            device.Parameters = data;
            device.IsReady = true;
            Save(componentUId);
        }

        // A cancelled read is reported as ConfigurationLoadingFailed too, because only Success
        // counts as completed. The data may be null.
        RaiseDeviceStatusChanged(componentUId,
            result == OperationResult.Success ? DeviceEvent.ConfigurationLoadingCompleted : DeviceEvent.ConfigurationLoadingFailed, data);
        return (result, data);
    }

    /// <summary>
    /// Читает текущие значения всех параметров устройства.
    /// </summary>
    public async Task<(OperationResult Result, DeviceParameters? Data)> ReadDeviceConfigAsync(Guid componentUId, CancellationToken ct)
    {
        if (GetDeviceService(componentUId) is not DeviceService service)
            return (OperationResult.Failed, null);

        var (result, data) = await service.ReadConfigurationAsync(DeviceOperationType.Read, ct);
        if (result == OperationResult.Success)
            RaiseDeviceStatusChanged(componentUId, DeviceEvent.WriteSuccess, data);
        return (result, data);
    }

    /// <summary>
    /// Читает текущие значения этих параметров.
    /// </summary>
    public async Task<(OperationResult Result, DeviceParameters? Data)> ReadDeviceParametersAsync(Guid componentUId,
        IReadOnlyList<Parameter> parameters, CancellationToken ct = default)
    {
        // Reads the whole configuration. The WriteSuccess event raised inside carries all values,
        // not just the requested ones.
        var (result, data) = await ReadDeviceConfigAsync(componentUId, ct);
        // For example, if the requested list holds (10, "A"), only values with address 10 and name
        // A are kept.
        return (result, data is null ? null : Only(data, parameters));
    }

    /// <summary>
    /// Записывает в устройство подготовленные значения этих параметров.
    /// </summary>
    public async Task<OperationResult> WriteDeviceParametersAsync(Guid componentUId, IReadOnlyList<Parameter> parameters,
        CancellationToken ct = default)
    {
        if (GetDeviceService(componentUId) is not DeviceService service)
            return OperationResult.Failed;

        // The service returns Success only when the read-back after writing gave data, so data is
        // non-null in the Success branch.
        var (result, data) = await service.WriteAsync(parameters, ct);
        if (result == OperationResult.Success)
            RaiseDeviceStatusChanged(componentUId, DeviceEvent.WriteSuccess, Only(data!, parameters));
        return result;
    }

    public Task<OperationResult> RebootDeviceAsync(Guid componentUId, CancellationToken ct = default)
        => GetDeviceService(componentUId) is DeviceService service ? service.RebootAsync(ct) : Task.FromResult(OperationResult.Failed);

    /// <summary>
    /// Cancels only the operation that holds the service lock. Operations still waiting in the
    /// queue go on.
    /// </summary>
    public void CancelCurrentOperation(Guid componentUId) => (GetDeviceService(componentUId) as DeviceService)?.CancelCurrentOperation();

    /// <summary>
    /// Включает опрос измерений устройства.
    /// </summary>
    public Task<OperationResult> StartPolling(Guid componentUId)
    {
        if (GetDeviceService(componentUId) is not DeviceService service)
            return Task.FromResult(OperationResult.Failed);

        // Returns as soon as the background loop starts, so Success means that polling started,
        // not that a measurement was read.
        service.StartPolling();
        return Task.FromResult(OperationResult.Success);
    }

    public Task<OperationResult> StopPolling(Guid componentUId)
    {
        // Reports Success even when the device has no service.
        GetDeviceService(componentUId)?.StopPolling();
        return Task.FromResult(OperationResult.Success);
    }

    /// <summary>
    /// Сообщает редактору, есть ли у устройства подготовленные к записи значения и все ли они верны.
    /// </summary>
    public Task BroadcastPreparedValuesChangedAsync(Guid componentUId, PreparedValuesState state)
        => _messageBus.Send(new PreparedValuesChangedMessage(componentUId, state));

    public void Dispose()
    {
        // Closes only the connections and raises no events; devices and saved states remain.
        foreach (var id in _services.Keys)
        {
            DisconnectFromDevice(id, false);
        }
    }

    /// <summary>
    /// Runs on the caller's thread, which may be a background task of a DeviceService.
    /// </summary>
    private void RaiseDeviceStatusChanged(Guid componentUId, DeviceEvent deviceEvent, DeviceParameters? data)
        => DeviceStatusChanged?.Invoke(componentUId, deviceEvent, data);

    /// <summary>
    /// Значения только этих параметров; параметр узнаётся по адресу и имени.
    /// </summary>
    private static DeviceParameters Only(DeviceParameters data, IReadOnlyList<Parameter> parameters)
    {
        // A parameter is identified by the pair of address and name; matching on only one of them
        // does not count.
        var keys = parameters.Select(p => (p.ModbusInfo.Address, p.Name)).ToHashSet();
        // All kept values go into a single catalogue, so the catalogue layout of the source is not
        // kept.
        return new DeviceParameters
        {
            DeviceName = data.DeviceName,
            FirmwareVersion = data.FirmwareVersion,
            Algorithm = data.Algorithm,
            Catalogues = [new ParameterCatalogue { Parameters = data.AllParameters().Where(p => keys.Contains((p.ModbusInfo.Address, p.Name))).ToList() }]
        };
    }

    private DeviceAggregate Register(Guid componentUId, string name, DeviceParameters? parameters)
    {
        // The device name from the parameters wins over the given name; the given name is always
        // the instance name.
        var device = new DeviceAggregate(componentUId, name)
        {
            Name = parameters?.DeviceName ?? name,
            FirmwareVersion = parameters?.FirmwareVersion ?? string.Empty,
            Algorithm = parameters?.Algorithm ?? new Algorithm(),
            Parameters = parameters
        };
        // An existing entry under the same id is replaced without Dispose being called.
        _devices[componentUId] = device;
        _saved[componentUId] = (DeviceAggregate)device.GetSnapshot();
        return device;
    }

    /// <summary>
    /// Used wherever an unknown id is an error, unlike Find.
    /// </summary>
    private DeviceAggregate GetDevice(Guid componentUId)
        => _devices.GetValueOrDefault(componentUId)
           ?? throw new InvalidOperationException(string.Format(ExceptionMessages.ComponentNotFound, componentUId));
}
