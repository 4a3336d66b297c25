// Stand-in for the hosting editor shell (not this project's code): starts the module, lists the
// project's devices, opens the module's documents as tabs through its factories, sends the bus
// commands and logs their results and the errors the module reports.
using System.Collections.ObjectModel;
using AgentModel.Contract;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ConfigurationEditor.Infrastructure;
using ConfigurationEditor.Messages.CommandResults;
using ConfigurationEditor.Messages.Commands;
using ConfigurationEditor.Messages.Messages;
using ConfigurationEditor.Messages.Queries;
using DeviceSimulator;
using EditorModule.MessageSystem;
using MessageBus;
using UniformResourceName;

namespace EditorShell;

/// <summary>A device component of the project.</summary>
public record ProjectDevice(Guid Id, string Name, string FactoryName)
{
    public override string ToString() => Name;
}

public partial class ShellViewModel : ObservableObject, IErrorChannel, IAgent<Exception>, IAgent<LogMessage>, IDisposable
{
    private const string Nid = "configuration_editor";
    public static readonly Urn OfflineAddingUrn = new(Nid, "offline_device_adding_editor.extension");
    public static readonly Urn OnlineAddingUrn = new(Nid, "online_device_adding_editor.extension");
    public static readonly Urn ParametersUrn = new(Nid, "device_parameters_editor.extension");

    [ObservableProperty]
    private TabDocument? _selectedDocument;

    [ObservableProperty]
    private ProjectDevice? _selectedDevice;

    public ShellViewModel()
    {
        var devices = new SimulatedDevices(Path.Combine(AppContext.BaseDirectory, "simulated-devices.json"));
        Module = new ConfigurationEditorModule(this, this, this, new BusAgent(this), devices, new SimulatedDhcpServer(devices));
    }

    public ConfigurationEditorModule Module { get; }

    public ObservableCollection<TabDocument> Documents { get; } = [];

    public ObservableCollection<ProjectDevice> Devices { get; } = [];

    public ObservableCollection<string> Log { get; } = [];

    /// <summary>Opens the document of the factory with this URN, or shows the open one.</summary>
    public async Task<TabDocument?> OpenDocument(Urn documentUrn, Guid componentUId)
    {
        var open = Documents.FirstOrDefault(d => d.DocumentUrn == documentUrn && d.UniqueId == componentUId);
        if (open is null)
        {
            var factory = Module.DocumentFactories.FirstOrDefault(f => f.DocumentUrn == documentUrn);
            open = factory is null ? null : await factory.CreateDocument(componentUId);
            if (open is null)
            {
                AddLog($"Документ {documentUrn} не открыт");
                return null;
            }

            Documents.Add(open);
        }

        SelectedDocument = open;
        return open;
    }

    public void CloseDocument(TabDocument document)
    {
        if (document.OnClose())
        {
            Documents.Remove(document);
        }
    }

    /// <summary>Closes the tabs of removed devices.</summary>
    private void CloseDocumentsOf(IReadOnlyCollection<Guid> componentUIds)
    {
        foreach (var document in Documents.Where(d => componentUIds.Contains(d.UniqueId)).ToList())
        {
            CloseDocument(document);
        }
    }

    [RelayCommand]
    private Task OpenOfflineAdding() => OpenDocument(OfflineAddingUrn, Guid.Empty);

    [RelayCommand]
    private Task OpenOnlineAdding() => OpenDocument(OnlineAddingUrn, Guid.Empty);

    [RelayCommand]
    private Task OpenParameters() => SelectedDevice is { } device ? OpenDocument(ParametersUrn, device.Id) : Task.CompletedTask;

    [RelayCommand]
    private Task AddNewDevice()
        => Send(new AddNewDeviceCommand { CorrelationId = Guid.NewGuid(), DeviceName = $"Устройство {Devices.Count + 1}" });

    public Task OpenFromFile(string path) => Send(new OpenDeviceFromFileCommand { CorrelationId = Guid.NewGuid(), FilePath = path });

    [RelayCommand]
    private Task Save() => SendForSelected(id => new SaveDeviceCommand { CorrelationId = id });

    [RelayCommand]
    private Task Rollback() => SendForSelected(id => new RollbackChangesCommand { CorrelationId = id });

    [RelayCommand]
    private Task Remove() => SendForSelected(id => new RemoveDeviceCommand { CorrelationId = id });

    [RelayCommand]
    private Task TagMap() => SendForSelected(id => new GetTagMapQuery { CorrelationId = id });

    [RelayCommand]
    private Task Reset() => Send(new ResetCommand());

    private Task SendForSelected(Func<Guid, BusMessage> command)
        => SelectedDevice is { } device ? Send(command(device.Id)) : Task.CompletedTask;

    /// <summary>Sends a command to the module's endpoint and acts on its result, if one came.</summary>
    public async Task<object?> Send(BusMessage command)
    {
        await Module.MessageEndPoint.Dispatch(command);
        var channel = command.Header.ResultChannel.Result;
        if (!channel.IsCompleted)
        {
            return null;
        }

        var result = await channel;
        OnResult(command, result);
        return result;
    }

    private void OnResult(BusMessage command, object result)
    {
        switch (result)
        {
            case AddNewDeviceResult r:
                Devices.Add(new ProjectDevice(r.CorrelationId, r.DeviceName, r.FactoryName));
                break;
            case OpenDeviceFromFileResult r:
                Devices.Add(new ProjectDevice(r.CorrelationId, r.DeviceName, r.FactoryName));
                break;
            case RemoveDeviceResult r:
                Devices.Remove(Devices.First(d => d.Id == r.CorrelationId));
                CloseDocumentsOf([r.CorrelationId]);
                break;
            case ResetResult:
                CloseDocumentsOf(Devices.Select(d => d.Id).ToList());
                Devices.Clear();
                break;
            case GetTagMapResponse r:
                AddLog($"Карта тегов:{Environment.NewLine}{r.TagMap.Content}");
                return;
        }

        AddLog($"{command.GetType().Name}: {(result is CommandResult { IsFailure: true } ? "ошибка" : "выполнено")}");
    }

    public Task Send(Exception exception)
    {
        AddLog($"Ошибка: {exception.Message}");
        return Task.CompletedTask;
    }

    public Task Send(LogMessage message)
    {
        AddLog(message.Message);
        return Task.CompletedTask;
    }

    private void AddLog(string line) => Dispatcher.UIThread.Post(() => Log.Insert(0, line));

    public void Dispose() => Module.Dispose();

    /// <summary>What the module tells the editor over the bus.</summary>
    private sealed class BusAgent(ShellViewModel shell) : IAgent<object>
    {
        public Task Send(object message)
        {
            if (message is DeviceComponentAddedMessage added)
            {
                Dispatcher.UIThread.Post(() => shell.Devices.Add(new ProjectDevice(added.ComponentUId, added.DeviceName, added.FactoryName)));
            }
            else if (message is PreparedValuesChangedMessage prepared)
            {
                Dispatcher.UIThread.Post(() => shell.AddLog($"Подготовленные значения {prepared.ComponentUId}: {prepared.State}"));
            }

            return Task.CompletedTask;
        }
    }
}
