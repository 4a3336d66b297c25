/*
 * Tab document for adding devices online. It gets a MainViewModel from the injected factory and
 * shows a resource title. It never reports changes and always agrees to close.
 */
using ConfigurationEditor.Application;
using ConfigurationEditor.Infrastructure.Adapters.ViewModels;
using ConfigurationEditor.Infrastructure.Properties;
using EditorModule.MessageSystem;
using UniformResourceName;

namespace ConfigurationEditor.Infrastructure.Adapters.Presenters;

/// <summary>
/// Главный Presenter для добавления устройств.
/// </summary>
internal sealed class MainPresenter : TabDocument
{
    public MainPresenter(Guid uniqueId, IViewModelFactory viewModelFactory) : base(uniqueId)
    {
        // Fails with ArgumentNullException before any view model is created.
        ArgumentNullException.ThrowIfNull(viewModelFactory, nameof(viewModelFactory));
        ViewModel = viewModelFactory.Create<MainViewModel>();
        Title = Resources.DeviceAddingTitle;
    }

    public MainViewModel ViewModel { get; }
    public override Urn DocumentUrn { get; } = new(Constants.NamespaceIdentifier, "online_device_adding_editor.extension");

    public override bool IsModified() => false;

    /// <summary>
    /// Returns true directly, without calling the base OnClose.
    /// </summary>
    public override bool OnClose() => true;
}
