/*
 * Wraps the offline-device adding view model in a tab document with a fixed localized title. The
 * tab never reports unsaved changes, so its title never changes. Closing the tab lets the view
 * model clean up, if it is IClosable, before the base tab closes.
 */
using ConfigurationEditor.Infrastructure.Properties;
using ConfigurationEditor.Infrastructure.Adapters.ViewModels;
using EditorModule.MessageSystem;

namespace ConfigurationEditor.Infrastructure.Adapters.Presenters;

/// <summary>
/// Презентер визуального представления добавления offline устройства.
/// </summary>
internal sealed class DeviceOfflinePresenter : TabDocument
{
    private readonly DeviceOfflineViewModel _viewModel;

    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="componentUId">Идентификатор компонента.</param>
    /// <param name="viewModel">ViewModel.</param>
    public DeviceOfflinePresenter(Guid componentUId, DeviceOfflineViewModel viewModel)
        : base(componentUId)
    {
        _viewModel = viewModel;

        // Context is what the tab's view binds to, while _viewModel keeps the typed reference that
        // OnClose uses.
        Context = viewModel;
        Title = Resources.DeviceOfflineAddingTitle;
    }

    /// <summary>
    /// URN таб-документа.
    /// </summary>
    public override UniformResourceName.Urn DocumentUrn { get; } = new(
        Application.Constants.NamespaceIdentifier,
        "offline_device_adding_editor.extension");

    /// <inheritdoc/>
    public override bool IsModified() => false;

    /// <inheritdoc/>
    public override bool OnClose()
    {
        (_viewModel as IClosable)?.OnClosing();
        return base.OnClose();
    }
}
