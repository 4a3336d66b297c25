/*
 * Edits one device's parameter tree and runs its device operations, kept in step with a controller
 * that reports device events. Controller events for this component are posted to the UI thread,
 * where they update the online status, the progress-bar state held in CurrentActiveOperation, and
 * the device values in the tree. Commands for read, write, reboot, factory reset and polling call
 * the controller. Read, write, reboot and configuration loading share one cancellation source.
 * Command availability comes from the live device service plus CurrentActiveOperation. The full
 * root list feeds every value walk, while a second, bound collection holds only the roots that
 * search and expand/collapse show.
 */
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Selection;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ConfigurationEditor.Application.Controllers;
using ConfigurationEditor.Application.Domain;
using ConfigurationEditor.Application.Helpers;
using ConfigurationEditor.Application.Services;
using ConfigurationEditor.Application.Services.DeviceManaging;
using ConfigurationEditor.Application.Services.DeviceOperations;
using ConfigurationEditor.DeviceCommunication;
using ConfigurationEditor.Infrastructure.Adapters.Enums;
using ConfigurationEditor.Infrastructure.Adapters.ViewModels.Base;
using ConfigurationEditor.Infrastructure.Details.Views.Dialogs;
using ConfigurationEditor.Infrastructure.Properties;
using ConfigurationEditor.Infrastructure.Services;
using ConfigurationEditor.Messages;
using EditorModule.MessageSystem;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace ConfigurationEditor.Infrastructure.Adapters.ViewModels;

/// <summary>
/// ViewModel para a view DeviceConfig com suporte a operações de eventos do TreeView e Polling
/// </summary>
internal partial class DeviceConfigViewModel : EditorViewModelBase<DeviceAggregate, DeviceController>
{
    /// <summary>
    /// Shows the success messages after a reboot, a read, a write and a factory reset.
    /// </summary>
    private readonly INotificationService _notificationService;
    /// <summary>
    /// Holds the cancellation source of the running cancellable operation, or null when none runs.
    /// ReadValues and WriteValues treat a non-null value as a request to cancel, and OnClosing
    /// cancels it.
    /// </summary>
    private CancellationTokenSource? _currentOperationCts;
    /// <summary>
    /// True while the loaded model still has IncompleteData. While it is true the tree is not
    /// built; a ConfigurationLoadCancelled event sets it back to false.
    /// </summary>
    [ObservableProperty]
    private bool _isConfigLoading;

    /// <summary>
    /// TogglePolling flips this before calling the controller and flips it back if the call fails.
    /// OnClosing reads it to decide whether polling must be stopped.
    /// </summary>
    [ObservableProperty]
    private bool _isPollingActive;

    /// <summary>
    /// Each change runs OnDeviceOnlineStatusChanged, which raises IsDeviceOnline and re-evaluates
    /// every device command.
    /// </summary>
    [ObservableProperty]
    private DeviceOnlineStatus _deviceOnlineStatus;

    [ObservableProperty]
    private bool _isPingActive;

    /// <summary>
    /// None means idle. CanExecuteForOperation lets a command run only when this is None or equals
    /// that command's own operation, so an active Read keeps Read enabled for cancelling and
    /// disables the rest.
    /// </summary>
    [ObservableProperty]
    private DeviceOperation _currentActiveOperation = DeviceOperation.None;

    [ObservableProperty]
    private string _progressBarTitle = string.Empty;

    [ObservableProperty]
    private bool _isProgressBarVisible;

    /// <summary>
    /// The collection the tree source is built over. Search and expand/collapse clear and refill
    /// this same instance so the bound grid sees the change; only InitTreeSource replaces it,
    /// together with a new source.
    /// </summary>
    private ObservableCollection<CatalogueNode> _rootNodes = [];
    /// <summary>
    /// Set by NotifyAltaAboutPreparedValues; CanExecuteWrite requires it, so Write stays disabled
    /// until at least one prepared value is valid.
    /// </summary>
    private bool _hasAnyPreparedValidValues;

    /// <summary>
    /// True when any prepared value exists, valid or not; its change handler re-evaluates
    /// ClearPreparedValuesCommand.
    /// </summary>
    [ObservableProperty]
    private bool _canExecuteClearPreparedValues;

    /// <summary>
    /// Starts as an empty source and is replaced by InitTreeSource. The setter raises no
    /// notification, so InitTreeSource raises it by hand.
    /// </summary>
    public HierarchicalTreeDataGridSource<ParameterNode> TreeSource { get; private set; } = new([]);

    // Lista materializada para segurar referências fortes (o SelectionModel usa WeakReferences)
    protected List<ParameterNode> _selectedItems = [];

    /// <summary>
    /// Subscribes to the controller's device events here; OnClosing removes the handler again so a
    /// closed editor no longer receives them.
    /// </summary>
    public DeviceConfigViewModel(
        DeviceController controller,
        IValidationService validationService,
        INotificationService notificationService,
        IErrorChannel errorChannel)
        : base(controller, validationService, errorChannel)
    {
        _notificationService = notificationService;
        controller.DeviceStatusChanged += OnDeviceStatusChanged;
    }

    /// <summary>
    /// Callback invocado após aplicar ou limpar o filtro de busca para rolar a view ao topo.
    /// </summary>
    public Action? ScrollToTopRequested { get; set; }

    /// <summary>
    /// The controller raises events for every component, so any other ComponentId is ignored. The
    /// remaining work is posted to the UI thread because it changes bound properties and tree
    /// nodes.
    /// </summary>
    private void OnDeviceStatusChanged(Guid componentId, DeviceEvent deviceEvent, DeviceParameters? deviceData)
    {
        if (componentId != ComponentId)
        {
            return;
        }

        Dispatcher.UIThread.Post(() =>
        {
            // Online, Offline and OperationCancelled only change the status and end the operation.
            // Start events open the progress bar, and the finish events close it.
            switch (deviceEvent)
            {
                case DeviceEvent.Online:
                    DeviceOnlineStatus = DeviceOnlineStatus.Online;
                    FinishOperation();
                    break;

                case DeviceEvent.Offline:
                    DeviceOnlineStatus = DeviceOnlineStatus.Offline;
                    FinishOperation();
                    break;

                case DeviceEvent.OperationCancelled:
                    DeviceOnlineStatus = DeviceOnlineStatus.Cancelled;
                    FinishOperation();
                    break;

                // A full read copies the device values into the tree, marks the editor modified
                // and saves through the controller. The operation ends even when no data came with
                // the event.
                case DeviceEvent.Read:
                    if (deviceData is not null)
                    {
                        UpdateDeviceValues(deviceData);
                        MarkModified();
                        _controller.Save(ComponentId);
                    }
                    FinishOperation();
                    break;

                // Polling updates only refresh device values. They do not save, mark modified or
                // end an operation, so a running progress bar stays as it is.
                case DeviceEvent.PollingUpdated:
                    if (deviceData is not null)
                    {
                        UpdateRuntimeValues(deviceData);
                    }
                    break;

                case DeviceEvent.RebootStarted:
                    StartOperation(DeviceOperation.Reboot, Resources.ProgressBarTitleReboot);
                    break;

                case DeviceEvent.RebootCompleted:
                    FinishOperation();
                    _notificationService.ShowSuccess(NotificationResources.RebootCompleted);
                    break;

                case DeviceEvent.ConfigurationLoadStarted:
                    StartOperation(DeviceOperation.LoadConfiguration, Resources.ProgressBarTitleLoadPrg);
                    break;

                // Runs OnModelLoaded again, which re-reads IncompleteData and, once the data is
                // complete, builds the tree.
                case DeviceEvent.ConfigurationLoadFinished:
                    FinishOperation();
                    OnModelLoaded();
                    break;

                case DeviceEvent.ConfigurationLoadCancelled:
                    // Ends the load without building a tree; IsConfigLoading is cleared so the
                    // view leaves its loading state.
                    FinishOperation();
                    IsConfigLoading = false;
                    break;
            }

            // Runs after every event, including ignored event kinds, so command availability
            // follows the latest status and operation.
            RefreshCommands();
        });
    }

    /// <summary>
    /// Setting CurrentActiveOperation also posts a command refresh through
    /// OnCurrentActiveOperationChanged.
    /// </summary>
    private void StartOperation(DeviceOperation operation, string progressBarTitle)
    {
        CurrentActiveOperation = operation;
        ProgressBarTitle = progressBarTitle;
        IsProgressBarVisible = true;
    }

    private void FinishOperation()
    {
        CurrentActiveOperation = DeviceOperation.None;
        IsProgressBarVisible = false;
    }

    /// <summary>
    /// Derives one state from all prepared values in the full tree. For example, three prepared
    /// values with one invalid give InvalidOnly, yet _hasAnyPreparedValidValues is still true, so
    /// Write stays enabled. No prepared values give None and disable clearing, and all valid give
    /// ValidAvailable.
    /// </summary>
    private async Task NotifyAltaAboutPreparedValues()
    {
        List<PreparedParameterInfo> prepared = CollectAllPreparedParameters();

        PreparedValuesState state = prepared.Count == 0
            ? PreparedValuesState.None
            : prepared.Any(x => !x.IsValid)
                ? PreparedValuesState.InvalidOnly
                : PreparedValuesState.ValidAvailable;

        CanExecuteClearPreparedValues = state != PreparedValuesState.None;
        _hasAnyPreparedValidValues = prepared.Any(x => x.IsValid);
        // IsWriteEnabled is computed, so its change has to be raised explicitly after the flag
        // above changes.
        OnPropertyChanged(nameof(IsWriteEnabled));

        WriteValuesCommand.NotifyCanExecuteChanged();

        // The broadcast goes out only after the local flags and commands are updated.
        await _controller.BroadcastPreparedValuesChangedAsync(ComponentId, state);
    }

    /// <summary>
    /// Copies the service's current online and ping state. With no service for this component, the
    /// previous values stay.
    /// </summary>
    private void UpdateStateFromService()
    {
        IDeviceService? deviceService = _controller.GetDeviceService(ComponentId);
        if (deviceService != null)
        {
            DeviceOnlineStatus = deviceService.OnlineStatus;
            IsPingActive = deviceService.PingActive;
        }
    }

    /// <summary>
    /// Avoids starting a second load: if the service is already loading this configuration, only
    /// the progress bar is shown, and the finish event completes it. Otherwise a load starts
    /// without being awaited.
    /// </summary>
    private void HandleIncompleteConfigLoading()
    {
        IDeviceService? deviceService = _controller.GetDeviceService(ComponentId);
        if (deviceService is null)
        {
            return;
        }

        if (IsConfigLoadAlreadyInProgress(deviceService))
        {
            StartOperation(DeviceOperation.LoadConfiguration, Resources.ProgressBarTitleLoadPrg);
        }
        else
        {
            _ = LoadPrg();
        }
    }

    /// <summary>
    /// Both checks are needed: a running operation of any other type is not a configuration load.
    /// </summary>
    private static bool IsConfigLoadAlreadyInProgress(IDeviceService deviceService)
    {
        if (!deviceService.IsOperationInProgress)
        {
            return false;
        }

        return deviceService.OperationInProgressType == DeviceOperationType.LoadConfigurationFromDevice;
    }

    /// <summary>
    /// The order matters. Loading state and service state come first. The tree is built only for
    /// complete data, and the prepared-value state is computed last so it walks the tree just
    /// built. With incomplete data the tree stays as it was until ConfigurationLoadFinished calls
    /// this again.
    /// </summary>
    protected override void OnModelLoaded()
    {
        IsConfigLoading = _model?.IncompleteData == true;
        UpdateUIFromModel();
        ValidateAfterLoad();

        if (IsConfigLoading)
        {
            HandleIncompleteConfigLoading();
        }
        else
        {
            InitTreeSource();
        }

        MarkModified();
        _ = NotifyAltaAboutPreparedValues();
    }

    /// <summary>
    /// With no model nothing changes; otherwise only the online and ping state are refreshed from
    /// the service.
    /// </summary>
    protected override void UpdateUIFromModel()
    {
        if (_model == null)
        {
            return;
        }

        UpdateStateFromService();
    }

    /// <summary>
    /// Every root catalogue of the model, whatever the search shows. Prepared-value, default-value
    /// and device-value walks all start here, so nodes hidden by search are still included.
    /// </summary>
    private List<CatalogueNode> _allRootNodes = [];

    private void ValidateAfterLoad()
    {
    }

    /// <summary>
    /// Tears down in this order: node handlers, the controller event, any running cancellable
    /// operation, then polling if this editor had started it.
    /// </summary>
    public override void OnClosing()
    {
        base.OnClosing();

        if (_rootNodes != null)
        {
            UnsubscribeFromParameterChanges(_rootNodes);
        }

        _controller.DeviceStatusChanged -= OnDeviceStatusChanged;

        _currentOperationCts?.Cancel();

        IDeviceService? deviceService = _controller.GetDeviceService(ComponentId);
        if (deviceService != null && IsPollingActive)
        {
            deviceService.StopPolling();
        }
    }

    public void InitTreeSource()
    {
        // Only catalogues with some access rights and with data become roots; a null model or
        // parameter set gives an empty tree.
        _allRootNodes = _model?.Parameters?.Catalogues
            .Where(c => c.AccessRights != AccessRights.None && c.HasData)
            .Select(c => new CatalogueNode(c))
            .ToList() ?? [];
        _rootNodes = new ObservableCollection<CatalogueNode>(_allRootNodes);
        SubscribeToParameterChanges(_allRootNodes);
        // The first column is the expander: it takes children from Children, shows an expander
        // only when there is at least one child, and binds expansion to IsExpanded. The star
        // widths 2:1:1:1:1 give the parameter column a third of the shared width and each other
        // column a sixth, never below its pixel minimum.
        HierarchicalTreeDataGridSource<ParameterNode> source = new(_rootNodes)
        {
            Columns =
            {
                new HierarchicalExpanderColumn<ParameterNode>(
                    new TemplateColumn<ParameterNode>(Resources.HeaderParameter, "CatalogueNameTemplate", width: new GridLength(2, GridUnitType.Star),
                        options: new TemplateColumnOptions<ParameterNode> { MinWidth = new GridLength(100, GridUnitType.Pixel) }),
                    x => x.Children,
                    x => x.Children != null && x.Children.Count > 0,
                    x => x.IsExpanded),

                new TemplateColumn<ParameterNode>(Resources.HeaderDeviceValue, "DeviceValueSelector", width: new GridLength(1, GridUnitType.Star),
                    options: new TemplateColumnOptions<ParameterNode> { MinWidth = new GridLength(190, GridUnitType.Pixel) }),

                new TemplateColumn<ParameterNode>(Resources.HeaderPreparedValue, "PreparedValueSelector", width: new GridLength(1, GridUnitType.Star),
                    options: new TemplateColumnOptions<ParameterNode> { MinWidth = new GridLength(210, GridUnitType.Pixel) }),

                new TemplateColumn<ParameterNode>(Resources.HeaderRange, "RangeValueSelector", width: new GridLength(1, GridUnitType.Star),
                    options: new TemplateColumnOptions<ParameterNode> { MinWidth = new GridLength(100, GridUnitType.Pixel) }),

                new TemplateColumn<ParameterNode>(Resources.HeaderFactoryValue, "FactoryValueSelector", width: new GridLength(1, GridUnitType.Star),
                    options: new TemplateColumnOptions<ParameterNode> { MinWidth = new GridLength(180, GridUnitType.Pixel) })
            }
        };

        // Multi-select is enabled. Each selection change replaces _selectedItems with a new list,
        // so clearing the selection leaves an empty list.
        TreeDataGridRowSelectionModel<ParameterNode> selection = new(source) { SingleSelect = false };
        selection.SelectionChanged += (sender, e) =>
        {
            var selectedItems = selection.SelectedItems?.Cast<ParameterNode>().ToList() ?? [];
            _selectedItems = selectedItems;
        };
        // The same model is exposed for the view and attached to the source, so both share one
        // selection.
        Selection = selection;
        source.Selection = selection;

        TreeSource = source;

        OnPropertyChanged(nameof(TreeSource));
    }

    /// <summary>
    /// Walks Children depth-first, attaching OnParameterChanged to every node.
    /// </summary>
    private void SubscribeToParameterChanges(IEnumerable<ParameterNode> nodes)
    {
        foreach (ParameterNode node in nodes)
        {
            node.ParameterChanged += OnParameterChanged;

            if (node.Children != null && node.Children.Count > 0)
            {
                SubscribeToParameterChanges(node.Children);
            }
        }
    }

    /// <summary>
    /// Mirrors the subscribe walk, so it removes the handlers from the nodes the subscribe walk
    /// reached.
    /// </summary>
    private void UnsubscribeFromParameterChanges(IEnumerable<ParameterNode> nodes)
    {
        foreach (ParameterNode node in nodes)
        {
            node.ParameterChanged -= OnParameterChanged;

            if (node.Children != null && node.Children.Count > 0)
            {
                UnsubscribeFromParameterChanges(node.Children);
            }
        }
    }

    /// <summary>
    /// Any edit of a node marks the editor modified and recomputes the prepared-value state and
    /// Write availability.
    /// </summary>
    private void OnParameterChanged(ParameterNode node)
    {
        MarkModified();
        _ = NotifyAltaAboutPreparedValues();
    }

    public TreeDataGridRowSelectionModel<ParameterNode>? Selection { get; set; }

    /// <summary>
    /// Returns the list stored by the last selection change, not a copy.
    /// </summary>
    private List<ParameterNode> GetSelectedItems() => _selectedItems;

    [RelayCommand]
    private async Task ExpandAll()
    {
        // The guard is checked inside the command, because the command has no CanExecute; when
        // everything is already expanded it does nothing.
        if (!CanExpandAll())
        {
            return;
        }

        // The visible roots are taken out, expanded, and added back at render priority, so the
        // bound collection reports a reset and an add for each root after the state changed.
        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            // Usar roots ativos (filtrados durante busca, completos sem busca)
            var roots = GetActiveRoots();
            _rootNodes.Clear();
            ExpandModelsRecursively(roots);
            foreach (CatalogueNode node in roots)
            {
                _rootNodes.Add(node);
            }
        }, DispatcherPriority.Render);
    }

    [RelayCommand]
    private async Task CollapseAll()
    {
        // When everything is already collapsed the command returns without touching the tree.
        if (!CanCollapseAll())
        {
            return;
        }

        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            // Usar roots ativos (filtrados durante busca, completos sem busca)
            var roots = GetActiveRoots();
            _rootNodes.Clear();
            CollapseModelsRecursively(roots);
            foreach (CatalogueNode node in roots)
            {
                _rootNodes.Add(node);
            }
        }, DispatcherPriority.Render);
    }

    /// <summary>
    /// Inverted check: expansion is offered while at least one expandable catalogue among the
    /// visible roots is collapsed.
    /// </summary>
    private bool CanExpandAll() => !AreAllExpanded(GetActiveRoots());

    private bool CanCollapseAll() => !AreAllCollapsed(GetActiveRoots());

    /// <summary>
    /// Looks only at catalogue nodes and skips the ones that are not expandable. For example, an
    /// expanded root with one collapsed expandable child catalogue returns false. An empty sequence
    /// returns true.
    /// </summary>
    private bool AreAllExpanded(IEnumerable<ParameterNode> nodes)
    {
        foreach (CatalogueNode node in nodes.Where(x => x is CatalogueNode))
        {
            if (node.IsExpandable)
            {
                if (!node.IsExpanded)
                {
                    return false;
                }

                if (node.Children.Count > 0 && !AreAllExpanded(node.Children))
                {
                    return false;
                }
            }
        }

        return true;
    }

    private bool AreAllCollapsed(IEnumerable<ParameterNode> nodes)
    {
        foreach (CatalogueNode node in nodes.Where(x => x is CatalogueNode))
        {
            if (node.IsExpandable)
            {
                if (node.IsExpanded)
                {
                    return false;
                }

                if (node.Children.Count > 0 && !AreAllCollapsed(node.Children))
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Sets IsExpanded through the property and descends through Children, so only children
    /// reachable through Children are expanded.
    /// </summary>
    private static void ExpandModelsRecursively(IEnumerable<ParameterNode> nodes)
    {
        foreach (ParameterNode node in nodes)
        {
            if (node is CatalogueNode catNode)
            {
                catNode.IsExpanded = true;
                ExpandModelsRecursively(catNode.Children);
            }
        }
    }

    /// <summary>
    /// Uses SetIsExpandedDirectly instead of the property and descends through AllChildren, so
    /// catalogues hidden by search are collapsed as well.
    /// </summary>
    private static void CollapseModelsRecursively(IEnumerable<ParameterNode> nodes)
    {
        foreach (ParameterNode node in nodes)
        {
            if (node is CatalogueNode catNode)
            {
                catNode.SetIsExpandedDirectly(false);
                CollapseModelsRecursively(catNode.AllChildren);
            }
        }
    }

    /// <summary>
    /// Retorna os roots ativos: filtrados durante busca, completos sem busca.
    /// </summary>
    private List<CatalogueNode> GetActiveRoots() =>
        string.IsNullOrEmpty(_searchText) ? _allRootNodes : [.. _rootNodes];

    public bool IsDeviceOnline => DeviceOnlineStatus == DeviceOnlineStatus.Online;

    /// <summary>
    /// Asks the service for its live status instead of the cached property. For example, an online
    /// device running Read allows Read (a second press cancels) but not Write or Reboot.
    /// </summary>
    private bool CanExecuteForOperation(DeviceOperation operation)
    {
        IDeviceService? deviceService = _controller.GetDeviceService(ComponentId);

        if (deviceService is null || deviceService.OnlineStatus != DeviceOnlineStatus.Online)
        {
            return false;
        }

        return CurrentActiveOperation == DeviceOperation.None || CurrentActiveOperation == operation;
    }

    private bool CanExecuteRead() => CanExecuteForOperation(DeviceOperation.Read);

    /// <summary>
    /// Besides the operation rule, at least one prepared value must be valid.
    /// </summary>
    private bool CanExecuteWrite() => CanExecuteForOperation(DeviceOperation.Write) && _hasAnyPreparedValidValues;

    public bool IsWriteEnabled => CanExecuteWrite();

    private bool CanExecuteReboot() => CanExecuteForOperation(DeviceOperation.Reboot);

    /// <summary>
    /// Passing None means the factory reset can run only when no operation is active.
    /// </summary>
    private bool CanExecuteFactoryReset() => CanExecuteForOperation(DeviceOperation.None);

    /// <summary>
    /// Polling may also be toggled after a cancelled operation, but only while no operation is
    /// active.
    /// </summary>
    private bool CanTogglePolling()
    {
        IDeviceService? deviceService = _controller.GetDeviceService(ComponentId);

        if (deviceService is not null && (deviceService.OnlineStatus == DeviceOnlineStatus.Online ||
                                          deviceService.OnlineStatus == DeviceOnlineStatus.Cancelled))
        {
            return CurrentActiveOperation == DeviceOperation.None;
        }

        return false;
    }

    /// <summary>
    /// ClearPreparedValuesCommand is not here; OnCanExecuteClearPreparedValuesChanged re-evaluates
    /// it.
    /// </summary>
    private void RefreshCommands()
    {
        TogglePollingCommand.NotifyCanExecuteChanged();
        ReadValuesCommand.NotifyCanExecuteChanged();
        WriteValuesCommand.NotifyCanExecuteChanged();
        RebootDeviceCommand.NotifyCanExecuteChanged();
        FactoryResetCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// The status can change from a non-UI context, so the notifications and the prepared-value
    /// broadcast are posted to the UI thread.
    /// </summary>
    partial void OnDeviceOnlineStatusChanged(DeviceOnlineStatus value)
    {
        Dispatcher.UIThread.Post(() =>
        {
            OnPropertyChanged(nameof(IsDeviceOnline));
            RefreshCommands();
            _ = NotifyAltaAboutPreparedValues();
        });
    }

    partial void OnCurrentActiveOperationChanged(DeviceOperation value)
    {
        Dispatcher.UIThread.Post(RefreshCommands);
    }

    partial void OnCanExecuteClearPreparedValuesChanged(bool value)
    {
        ClearPreparedValuesCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Loads the configuration under its own cancellation source, which OnClosing can cancel. Only
    /// a failure is reported here; the returned data is not read.
    /// </summary>
    private async Task LoadPrg()
    {
        _currentOperationCts = new CancellationTokenSource();

        try
        {
            (OperationResult Result, DeviceParameters? Data) result = await _controller.LoadDeviceConfigAsync(
               ComponentId,
               _currentOperationCts.Token);

            if (result.Result == OperationResult.Failed)
            {
                await _errorChannel.Send(new InvalidOperationException(Resources.OperationReadFailedMessage));
            }
        }
        finally
        {
            _currentOperationCts?.Dispose();
            _currentOperationCts = null;
        }
    }

    [RelayCommand(CanExecute = nameof(CanTogglePolling))]
    private async Task TogglePolling()
    {
        // Flips first so the view shows the new state at once. Example: off becomes on,
        // StartPolling fails, the flag returns to off and the error is sent.
        IsPollingActive = !IsPollingActive;

        if (IsPollingActive)
        {
            OperationResult result = await _controller.StartPolling(ComponentId);

            if (result == OperationResult.Failed)
            {
                IsPollingActive = false;
                await _errorChannel.Send(new InvalidOperationException(Resources.OperationPollingStartFailedMessage));
            }
        }
        else
        {
            OperationResult result = await _controller.StopPolling(ComponentId);

            if (result == OperationResult.Failed)
            {
                IsPollingActive = true;
                await _errorChannel.Send(new InvalidOperationException(Resources.OperationPollingStopFailedMessage));
            }
        }
    }

    /// <summary>
    /// Concurrent execution lets a second press run while the first read is still awaiting, so that
    /// press reaches the cancel branch below.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanExecuteRead), AllowConcurrentExecutions = true)]
    private async Task ReadValues()
    {
        // Se já estiver executando, cancela a operação atual
        if (_currentOperationCts is not null)
        {
            // The progress bar is closed before the controller is told to cancel.
            FinishOperation();

            _controller.CancelCurrentOperation(ComponentId);

            _currentOperationCts?.Cancel();
            _currentOperationCts?.Dispose();
            // Nulling the field tells the first Read call, still awaiting, that it was cancelled;
            // its finally then finds the field no longer holds its source and leaves it alone.
            _currentOperationCts = null;

            return;
        }

        StartOperation(DeviceOperation.Read, Resources.ProgressBarTitleReadValues);

        _currentOperationCts = new CancellationTokenSource();
        // Keeps its own reference so the finally block can tell whether the shared field still
        // belongs to this read.
        CancellationTokenSource operationCts = _currentOperationCts;

        try
        {
            (OperationResult Result, DeviceParameters? Data) result = await _controller.ReadDeviceConfigAsync(
               ComponentId,
               _currentOperationCts.Token);

            // A cancelled or other result is neither reported nor announced.
            switch (result.Result)
            {
                case OperationResult.Success:
                    _notificationService.ShowSuccess(NotificationResources.DeviceParametersReadCompleted);
                    break;

                case OperationResult.Failed:
                    await _errorChannel.Send(new InvalidOperationException(Resources.OperationReadFailedMessage));
                    break;
            }
        }
        finally
        {
            // A read started after this one was cancelled keeps its own source.
            if (_currentOperationCts == operationCts)
            {
                _currentOperationCts?.Dispose();
                _currentOperationCts = null;
            }
        }
    }

    [RelayCommand(CanExecute = nameof(CanExecuteWrite), AllowConcurrentExecutions = true)]
    private async Task WriteValues()
    {
        // Same cancel branch as ReadValues. A press while a write runs cancels it, and
        // WriteParametersToDevice notices the nulled field.
        if (_currentOperationCts is not null)
        {
            FinishOperation();

            _controller.CancelCurrentOperation(ComponentId);

            _currentOperationCts?.Cancel();
            _currentOperationCts?.Dispose();
            _currentOperationCts = null;

            return;
        }

        // Example: five prepared values with two invalid write the three valid ones after
        // confirmation. With none valid, an error is sent and nothing is written.
        var preparedParameters = CollectAllPreparedParameters();

        if (preparedParameters.Count == 0)
        {
            await _errorChannel.Send(new InvalidOperationException(Resources.OperationFactoryResetNoPreparedParametersMessage));
            return;
        }

        var validParameters = preparedParameters.Where(p => p.IsValid).Select(p => p.Parameter).ToList();
        var hasInvalidValues = validParameters.Count < preparedParameters.Count;

        if (validParameters.Count == 0)
        {
            await _errorChannel.Send(new InvalidOperationException(Resources.OperationFactoryResetNoValidParametersMessage));
            return;
        }

        if (hasInvalidValues)
        {
            // ShowConfirmationAsync returns false when there is no main window, so the write is
            // then skipped as if declined.
            var confirmed = await ShowConfirmationAsync(
                Resources.ConfirmationWriteDataInvalidValuesTitle,
                Resources.ConfirmationWriteDataInvalidValuesMessage);

            if (!confirmed)
            {
                return;
            }
        }

        await WriteParametersToDevice(validParameters);
    }

    /// <summary>
    /// Writes the parameters, reads them back, clears only the valid prepared values and saves. A
    /// failed read-back is reported, but clearing, saving and the success message still follow.
    /// </summary>
    private async Task WriteParametersToDevice(List<Parameter> parameters)
    {
        StartOperation(DeviceOperation.Write, Resources.ProgressBarTitleWriteValues);

        _currentOperationCts = new CancellationTokenSource();

        try
        {
            OperationResult writeResult = await _controller.WriteDeviceParametersAsync(
                ComponentId,
                parameters,
                _currentOperationCts.Token);

            if (writeResult == OperationResult.Failed)
            {
                await _errorChannel.Send(new InvalidOperationException(Resources.OperationWriteFailedMessage));
                FinishOperation();
                return;
            }

            // A null field here means a cancel press came during the write, so the read-back is
            // skipped.
            if (_currentOperationCts == null)
            {
                return;
            }

            (OperationResult Result, DeviceParameters? Data) readResult = await _controller.ReadDeviceParametersAsync(
                ComponentId,
                parameters,
                _currentOperationCts.Token);

            if (readResult.Result == OperationResult.Failed)
            {
                await _errorChannel.Send(new InvalidOperationException(Resources.OperationReadAfterWriteFailedMessage));
            }

            ResetValidPreparedValues();

            _controller.Save(ComponentId);

            _notificationService.ShowSuccess(NotificationResources.DeviceParametersWriteCompleted);
        }
        catch (OperationCanceledException)
        {
            return;
        }
        finally
        {
            _currentOperationCts?.Dispose();
            _currentOperationCts = null;
            FinishOperation();
        }
    }

    /// <summary>
    /// The progress bar for a reboot is opened and closed by the RebootStarted and RebootCompleted
    /// events, not here.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanExecuteReboot))]
    private async Task RebootDevice()
    {
        _currentOperationCts = new CancellationTokenSource();

        try
        {
            OperationResult result = await _controller.RebootDeviceAsync(
                ComponentId,
                _currentOperationCts.Token);

            if (result == OperationResult.Failed)
            {
                await _errorChannel.Send(new InvalidOperationException(Resources.OperationRebootFailedMessage));
            }
        }
        finally
        {
            _currentOperationCts?.Dispose();
            _currentOperationCts = null;
        }
    }

    /// <summary>
    /// No concurrent execution, so the command stays disabled while a reset is running, including
    /// while the confirmation dialog is open.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanExecuteFactoryReset), AllowConcurrentExecutions = false)]
    private async Task FactoryReset()
    {
        var confirmed = await ShowConfirmationAsync(
            Resources.ConfirmationFactoryResetTitle,
            Resources.ConfirmationFactoryResetMessage);

        if (!confirmed)
        {
            return;
        }

        var defaultParameters = CollectDefaultParameters();

        if (defaultParameters.Count == 0)
        {
            await _errorChannel.Send(new InvalidOperationException(Resources.OperationFactoryResetNoDefaultParametersMessage));
            return;
        }

        await WriteDefaultParametersToDevice(defaultParameters);
    }

    /// <summary>
    /// Calls the controller without a cancellation token, so the cancel branches of Read and Write
    /// cannot stop it. Any exception is sent to the error channel, and the progress bar is closed
    /// in every case.
    /// </summary>
    private async Task WriteDefaultParametersToDevice(List<Parameter> parameters)
    {
        StartOperation(DeviceOperation.FactoryReset, Resources.ProgressBarTitleFactoryReset);

        try
        {
            OperationResult writeResult =
                await _controller.WriteDeviceParametersAsync(ComponentId, parameters);

            if (writeResult == OperationResult.Failed)
            {
                await _errorChannel.Send(new InvalidOperationException(Resources.OperationWriteFailedMessage));
                FinishOperation();
                return;
            }

            (OperationResult Result, DeviceParameters? Data) readResult =
                await _controller.ReadDeviceParametersAsync(ComponentId, parameters);

            if (readResult.Result == OperationResult.Failed)
            {
                await _errorChannel.Send(new InvalidOperationException(Resources.OperationReadAfterWriteFailedMessage));
            }

            _controller.Save(ComponentId);

            _notificationService.ShowSuccess(NotificationResources.FactoryResetCompleted);
        }
        catch (Exception ex)
        {
            await _errorChannel.Send(ex);
        }
        finally
        {
            FinishOperation();
        }
    }

    /// <summary>
    /// Collects writable parameters that have a default value, from the full tree. Each one is
    /// deep-copied before its prepared value is set to the default, so the nodes' own prepared
    /// values stay unchanged.
    /// </summary>
    private List<Parameter> CollectDefaultParameters()
    {
        List<Parameter> result = [];

        void CollectRecursive(ParameterNode node)
        {
            if (node.Parameter?.DefaultValue != null &&
                node.AccessRights == AccessRights.ReadWrite)
            {
                Parameter parameter = DeviceAggregate.DeepCopyParameter(node.Parameter);
                parameter.PreparedValue = parameter.DefaultValue;

                // Exact type comparison: only a plain EnumParameter gets its option fields set to
                // the default; a subclass would not match.
                if (node.Parameter.GetType() == typeof(EnumParameter))
                {
                    ((EnumParameter)parameter).SelectedOption = (EnumOption?)parameter.DefaultValue;
                    ((EnumParameter)parameter).SelectedDeviceOption = (EnumOption?)parameter.DefaultValue;
                }

                result.Add(parameter);
            }

            // Catalogues are walked through AllChildren, so parameters hidden by search are
            // included.
            IEnumerable<ParameterNode> children = node is CatalogueNode cat ? cat.AllChildren : node.Children;
            foreach (ParameterNode child in children)
            {
                CollectRecursive(child);
            }
        }

        foreach (CatalogueNode rootNode in _allRootNodes)
        {
            CollectRecursive(rootNode);
        }

        return result;
    }

    [RelayCommand(CanExecute = nameof(CanExecuteClearPreparedValues))]
    private async Task ClearPreparedValues()
    {
        // Clears every prepared value, valid or invalid, across the full tree.
        ResetAllPreparedValues();
    }

    [RelayCommand]
    private async Task ContextMenuClearPreparedValue()
    {
        // An empty selection does nothing. Otherwise only the selected nodes that have a prepared
        // value are cleared, one after another, and the selection is then emptied.
        var selectedItems = GetSelectedItems();
        if (selectedItems.Count == 0)
        {
            return;
        }

        foreach (ParameterNode node in selectedItems.Where(n => n.IsPrepared))
        {
            await node.ClearPreparedValue();
        }

        Selection?.Clear();
    }

    private void ResetAllPreparedValues()
    {
        foreach (CatalogueNode rootNode in _allRootNodes)
        {
            ResetPreparedValuesRecursively(rootNode, validOnly: false);
        }

        MarkModified();
    }

    /// <summary>
    /// Used after a successful write: invalid prepared values were not written, so they stay in the
    /// tree.
    /// </summary>
    private void ResetValidPreparedValues()
    {
        foreach (CatalogueNode rootNode in _allRootNodes)
        {
            ResetPreparedValuesRecursively(rootNode, validOnly: true);
        }

        MarkModified();
    }

    /// <summary>
    /// Example: with validOnly set, a prepared node whose IsValid() is false keeps its value, while
    /// a valid one loses it. Enum nodes also lose their selected option.
    /// </summary>
    private void ResetPreparedValuesRecursively(ParameterNode node, bool validOnly)
    {
        if (node.IsPrepared)
        {
            if (!validOnly || node.IsValid())
            {
                node.PreparedValue = null;

                if (node is EnumParameterNode enumNode)
                {
                    enumNode.SelectedEnumOption = null;
                }
            }
        }

        IEnumerable<ParameterNode> children = node is CatalogueNode cat ? cat.AllChildren : node.Children;
        foreach (ParameterNode child in children)
        {
            ResetPreparedValuesRecursively(child, validOnly);
        }
    }

    private void UpdateDeviceValues(DeviceParameters parameters)
    {
        // The received parameters are indexed by address and name, so every tree node needs only
        // one lookup.
        Dictionary<string, Parameter> parameterLookup = BuildParameterLookup(parameters);

        // Every root is walked, and below them AllChildren, so nodes hidden by search get new
        // device values too.
        foreach (CatalogueNode rootNode in _allRootNodes)
        {
            UpdateNodeRecursively(rootNode, parameterLookup);
        }
    }

    /// <summary>
    /// Polling data goes through the same node update as a full read.
    /// </summary>
    private void UpdateRuntimeValues(DeviceParameters parameters)
    {
        UpdateDeviceValues(parameters);
    }

    /// <summary>
    /// Records each node that has a parameter and a prepared value, together with its validity,
    /// walking AllChildren below catalogues so search does not hide any.
    /// </summary>
    private List<PreparedParameterInfo> CollectAllPreparedParameters()
    {
        List<PreparedParameterInfo> result = [];

        void CollectRecursive(ParameterNode node)
        {
            if (node.Parameter != null && node.IsPrepared)
            {
                result.Add(new PreparedParameterInfo(node.Parameter, node.IsValid()));
            }

            IEnumerable<ParameterNode> children = node is CatalogueNode cat ? cat.AllChildren : node.Children;
            foreach (ParameterNode child in children)
            {
                CollectRecursive(child);
            }
        }

        foreach (CatalogueNode rootNode in _allRootNodes)
        {
            CollectRecursive(rootNode);
        }

        return result;
    }

    /// <summary>
    /// One prepared parameter and whether its value passed validation when collected.
    /// </summary>
    private record PreparedParameterInfo(Parameter Parameter, bool IsValid);
    /// <summary>
    /// Returns the tree's own parameter objects, not copies, for prepared values that are valid.
    /// </summary>
    private List<Parameter> CollectDeviceParametersFromUI()
    {
        List<Parameter> parameters = [];

        foreach (CatalogueNode rootNode in _allRootNodes)
        {
            CollectPreparedParametersRecursively(rootNode, parameters);
        }

        return parameters;
    }

    private void CollectPreparedParametersRecursively(ParameterNode node, List<Parameter> parameters)
    {
        if (node.Parameter != null && node.IsPrepared && node.IsValid())
        {
            parameters.Add(node.Parameter);
        }

        IEnumerable<ParameterNode> children = node is CatalogueNode cat ? cat.AllChildren : node.Children;
        foreach (ParameterNode child in children)
        {
            CollectPreparedParametersRecursively(child, parameters);
        }
    }

    private string CreateParameterKey(Parameter param)
    {
        // Example: a parameter at address 40001 named Speed gives the key "40001:Speed".
        return $"{param.ModbusInfo.Address}:{param.Name}";
    }

    private Dictionary<string, Parameter> BuildParameterLookup(DeviceParameters parameters)
    {
        // Keys are compared ignoring case, so "40001:speed" finds the same entry. A later
        // parameter with the same key overwrites the earlier one.
        Dictionary<string, Parameter> lookup = new(StringComparer.OrdinalIgnoreCase);

        void CollectParameters(ParameterCatalogue catalogue)
        {
            if (catalogue.Parameters != null)
            {
                foreach (Parameter param in catalogue.Parameters)
                {
                    string key = CreateParameterKey(param);
                    lookup[key] = param;
                }
            }

            if (catalogue.Children != null)
            {
                foreach (ParameterCatalogue child in catalogue.Children)
                {
                    CollectParameters(child);
                }
            }
        }

        if (parameters.Catalogues != null)
        {
            foreach (ParameterCatalogue catalogue in parameters.Catalogues)
            {
                CollectParameters(catalogue);
            }
        }

        return lookup;
    }

    private void UpdateNodeRecursively(ParameterNode node, Dictionary<string, Parameter> parameterLookup)
    {
        // Catalogue nodes have no value of their own. A parameter node with no matching key keeps
        // its previous device value.
        if (node is not CatalogueNode && node.Parameter != null)
        {
            string paramKey = CreateParameterKey(node.Parameter);
            if (parameterLookup.TryGetValue(paramKey, out Parameter? updatedParam))
            {
                node.DeviceValue = updatedParam.DeviceValue;
            }
        }

        IEnumerable<ParameterNode> children = node is CatalogueNode cat ? cat.AllChildren : node.Children;
        if (children != null && children.Any())
        {
            foreach (ParameterNode child in children)
            {
                UpdateNodeRecursively(child, parameterLookup);
            }
        }
    }

    #region Search

    [ObservableProperty]
    private bool _isSearchVisible;

    [ObservableProperty]
    private bool _isSearchResultEmpty;

    private string _searchText = string.Empty;

    /// <summary>
    /// Catalogues that were expanded before the search began. It is captured at the first non-empty
    /// search text, kept while the text changes, and given back and cleared when the search is
    /// cleared.
    /// </summary>
    private HashSet<CatalogueNode>? _expandedBeforeSearch;

    [RelayCommand]
    private void ToggleSearch()
    {
        // Hiding the search first empties the text, which restores the full tree before the box
        // disappears.
        if (IsSearchVisible)
        {
            SearchText = string.Empty;
        }
        IsSearchVisible = !IsSearchVisible;
    }

    public string SearchText
    {
        get => _searchText;
        set
        {
            // SetProperty returns false for an unchanged value, so retyping the same text does not
            // filter again.
            if (SetProperty(ref _searchText, value))
            {
                if (string.IsNullOrEmpty(value))
                {
                    ClearSearchFilter();
                }
                else
                {
                    ApplySearchFilter();
                }
            }
        }
    }

    [RelayCommand]
    private void ClearSearch() => SearchText = string.Empty;

    /// <summary>
    /// Takes the expansion snapshot only once per search. Then, on the UI thread, it keeps the
    /// roots whose own ApplySearchFilter reports a match, expands the result and asks the view to
    /// scroll to the top.
    /// </summary>
    private void ApplySearchFilter()
    {
        if (_expandedBeforeSearch == null)
        {
            _expandedBeforeSearch = [];
            CollectExpandedNodes(_allRootNodes, _expandedBeforeSearch);
        }

        Dispatcher.UIThread.InvokeAsync(() =>
        {
            _rootNodes.Clear();
            foreach (CatalogueNode match in _allRootNodes
                .OfType<CatalogueNode>()
                .Where(c => c.ApplySearchFilter(_searchText))
                .ToList())
            {
                _rootNodes.Add(match);
            }
            IsSearchResultEmpty = _rootNodes.Count == 0;
            TreeSource.ExpandAll();
            ScrollToTopRequested?.Invoke();
        }, DispatcherPriority.Render);
    }

    /// <summary>
    /// Each root receives the snapshot through ClearSearchFilter. Then every root is shown again,
    /// the empty-result flag is cleared, and the snapshot is dropped so the next search takes a
    /// fresh one.
    /// </summary>
    private void ClearSearchFilter()
    {
        Dispatcher.UIThread.InvokeAsync(() =>
        {
            _rootNodes.Clear();
            foreach (CatalogueNode? node in _allRootNodes)
            {
                if (node is CatalogueNode catalogueNode)
                {
                    catalogueNode.ClearSearchFilter(_expandedBeforeSearch);
                }
            }

            foreach (CatalogueNode node in _allRootNodes)
            {
                _rootNodes.Add(node);
            }
            IsSearchResultEmpty = false;
            _expandedBeforeSearch = null;
            ScrollToTopRequested?.Invoke();
        }, DispatcherPriority.Render);
    }

    /// <summary>
    /// Follows AllChildren, so expanded catalogues are recorded even when they are currently
    /// hidden.
    /// </summary>
    private static void CollectExpandedNodes(IEnumerable<ParameterNode> nodes, HashSet<CatalogueNode> result)
    {
        foreach (ParameterNode node in nodes)
        {
            if (node is CatalogueNode catalogueNode)
            {
                if (catalogueNode.IsExpanded)
                {
                    result.Add(catalogueNode);
                }

                CollectExpandedNodes(catalogueNode.AllChildren, result);
            }
        }
    }

    #endregion
    /// <summary>
    /// Works only with a classic desktop lifetime that has a main window. In any other case it
    /// returns false, so callers treat it as a declined confirmation.
    /// </summary>
    private async Task<bool> ShowConfirmationAsync(string title, string message)
    {
        Window? mainWindow = (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        if (mainWindow is null)
        {
            return false;
        }

        var dialog = new ConfirmationDialog
        {
            TitleText = title,
            MessageText = message
        };

        return await dialog.ShowDialog<bool>(mainWindow);
    }
}
