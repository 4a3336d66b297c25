// Stand-in for the hosting editor shell (not this project's code): starts the module, opens its
// documents as tabs through its factories and keeps the log of what the module reports.
using System.Collections.ObjectModel;
using AgentModel.Contract;
using CommunityToolkit.Mvvm.ComponentModel;
using ConfigurationEditor.Infrastructure;
using EditorModule.MessageSystem;
using UniformResourceName;

namespace EditorShell;

public partial class ShellViewModel : ObservableObject, IErrorChannel, IAgent<Exception>, IAgent<LogMessage>, IDisposable
{
    [ObservableProperty]
    private TabDocument? _selectedDocument;

    public ShellViewModel()
    {
        Module = new ConfigurationEditorModule(this, this, this);
    }

    public ConfigurationEditorModule Module { get; }

    public ObservableCollection<TabDocument> Documents { get; } = [];

    public ObservableCollection<string> Log { get; } = [];

    /// <summary>Opens the document of the factory with this URN, or shows the open one.</summary>
    public async Task<TabDocument?> OpenDocument(Urn documentUrn, Guid componentUId)
    {
        var open = Documents.FirstOrDefault(d => d.DocumentUrn == documentUrn && d.UniqueId == componentUId);
        if (open is null)
        {
            var factory = Module.DocumentFactories.First(f => f.DocumentUrn == documentUrn);
            open = await factory.CreateDocument(componentUId);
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

    private void AddLog(string line) => Avalonia.Threading.Dispatcher.UIThread.Post(() => Log.Insert(0, line));

    public void Dispose() => Module.Dispose();
}
