/*
 * Presents the online device-adding screen as a tab. Its view model comes from the injected
 * IViewModelFactory and is exposed through the ViewModel property, and its title is a fixed
 * localized string. The tab never reports changes, and OnClose always returns true without calling
 * the base implementation.
 */
using ConfigurationEditor.Infrastructure.Properties;
using ConfigurationEditor.Infrastructure.Adapters.ViewModels;
using EditorModule.MessageSystem;

namespace ConfigurationEditor.Infrastructure.Adapters.Presenters;

/// <summary>
/// Презентер главного визуального представления.
/// </summary>
internal sealed class MainPresenter : TabDocument
{
    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="uniqueId">Идентификатор.</param>
    /// <param name="viewModelFactory">Фабрика для создания ViewModel.</param>
    /// <exception cref="ArgumentNullException"><paramref name="viewModelFactory"/> имеет значение <c>null</c>.</exception>
    public MainPresenter(Guid uniqueId, IViewModelFactory viewModelFactory)
        : base(uniqueId)
    {
        // Checking here turns a missing factory into ArgumentNullException instead of a
        // NullReferenceException on the next line.
        ArgumentNullException.ThrowIfNull(viewModelFactory);

        ViewModel = viewModelFactory.Create<MainViewModel>();
        Context = ViewModel;
        Title = Resources.DeviceAddingTitle;
    }

    /// <summary>
    /// URN таб-документа.
    /// </summary>
    public override UniformResourceName.Urn DocumentUrn { get; } = new(
        Application.Constants.NamespaceIdentifier,
        "online_device_adding_editor.extension");

    /// <summary>
    /// ViewModel главного окна.
    /// </summary>
    public MainViewModel ViewModel { get; }

    /// <inheritdoc/>
    public override bool IsModified() => false;

    /// <inheritdoc/>
    public override bool OnClose() => true;
}
