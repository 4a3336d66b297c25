/*
 * Hosts the device-parameters editor as a tab on top of PresenterBase, which handles controller
 * events, the modified marker in the title and unsubscribing on close. It adds a selector view
 * model that switches between parameter views and receives the connection-setup factory. It
 * resolves models by asking the device controller for the aggregate with the tab's id.
 */
using ConfigurationEditor.Application.Controllers;
using ConfigurationEditor.Application.Domain;
using ConfigurationEditor.Infrastructure.Adapters.ViewModelFactories;
using ConfigurationEditor.Infrastructure.Adapters.ViewModels;
using EditorModule.MessageSystem;

namespace ConfigurationEditor.Infrastructure.Adapters.Presenters;

/// <summary>
/// Презентер визуального представления параметров устройства.
/// </summary>
internal sealed class DeviceParametersPresenter : PresenterBase<DeviceAggregate, DeviceConfigViewModel, DeviceController>
{
    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="componentUId">Идентификатор компонента.</param>
    /// <param name="viewModel">ViewModel.</param>
    /// <param name="controller">Контроллер.</param>
    /// <param name="connectionSetupFactory">Фабрика ViewModel настроек подключения.</param>
    public DeviceParametersPresenter(
        Guid componentUId,
        DeviceConfigViewModel viewModel,
        DeviceController controller,
        ConnectionSetupViewModelFactory connectionSetupFactory)
        : base(componentUId, viewModel, controller)
    {
        // The selector receives this presenter itself, so it is created only after the base
        // constructor has already set Context and Title.
        SelectorViewModel = new DeviceViewSelectorViewModel(this, connectionSetupFactory);
    }

    /// <summary>
    /// ViewModel смены представлений параметров устройства.
    /// </summary>
    public DeviceViewSelectorViewModel SelectorViewModel { get; }

    /// <summary>
    /// ViewModel страницы с параметрами устройства.
    /// </summary>
    public DeviceConfigViewModel? ViewModel => Context as DeviceConfigViewModel;

    /// <summary>
    /// URN таб-документа.
    /// </summary>
    public override UniformResourceName.Urn DocumentUrn { get; } = new(
        Application.Constants.NamespaceIdentifier,
        Application.Constants.ParameterTreeResourceName);

    /// <inheritdoc/>
    protected override DeviceAggregate? GetModelFromController(Guid componentId) =>
        _controller.Find(componentId) as DeviceAggregate;

    /// <inheritdoc/>
    public override bool OnClose()
    {
        // The selector closes first, and base.OnClose then detaches the controller and view-model
        // events and closes the view model.
        SelectorViewModel.OnClosing();
        return base.OnClose();
    }
}
