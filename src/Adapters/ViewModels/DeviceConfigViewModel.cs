/*
 * Drives the editor view for one device component. It receives device status events from the
 * controller, handles each on the UI thread, and updates the online state, the progress bar and
 * which commands are enabled. A hierarchical grid source is built from the model's visible
 * catalogues, and each node's ParameterChanged recomputes the prepared-values state, which enables
 * writing and clearing and is broadcast through the controller. Read, write, reboot and
 * configuration loading share one token-source field, so a second press of read or write cancels
 * the running operation. While the loaded configuration is incomplete, loading is retried after a
 * fixed delay as long as the device stays connected. Search filters the bound root collection in
 * place and restores the earlier expansion when it is cleared.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ConfigurationEditor.Application.Controllers;
using ConfigurationEditor.Application.Domain;
using ConfigurationEditor.Application.Services;
using ConfigurationEditor.Infrastructure.Adapters.Enums;
using ConfigurationEditor.Infrastructure.Details.Views.Dialogs;
using ConfigurationEditor.DeviceCommunication;
using ConfigurationEditor.Infrastructure.Properties;
using ConfigurationEditor.Infrastructure.Services;
using ConfigurationEditor.Messages;
using EditorModule.MessageSystem;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Selection;
using Avalonia.Layout;
using Avalonia.Threading;
using Resources = ConfigurationEditor.Infrastructure.Properties.Resources;

namespace ConfigurationEditor.Infrastructure.Adapters.ViewModels;

internal partial class DeviceConfigViewModel : EditorViewModelBase<DeviceAggregate, DeviceController>
{
    private readonly INotificationService _notificationService;
    /// <summary>
    /// Token source of the running read, write, reboot or configuration load. Being non-null also
    /// serves as the in-progress flag that turns the read and write commands into cancel actions.
    /// </summary>
    private CancellationTokenSource? _currentOperationCts;
    /// <summary>
    /// Token source of a waiting, delayed retry of configuration loading; null when no retry is
    /// pending.
    /// </summary>
    private CancellationTokenSource? _configLoadRetryCts;
    /// <summary>
    /// Wait between a failed configuration load and the next attempt that
    /// ScheduleIncompleteConfigLoadRetry arms.
    /// </summary>
    private static readonly TimeSpan ConfigLoadRetryDelay = TimeSpan.FromSeconds(3);

    public DeviceConfigViewModel(
        DeviceController controller,
        IValidationService validationService,
        INotificationService notificationService,
        IErrorChannel errorChannel)
        : base(controller, validationService, errorChannel)
    {
        _notificationService = notificationService;
        // OnClosing removes this handler again; both must stay paired.
        controller.DeviceStatusChanged += OnDeviceStatusChanged;
    }

    /// <summary>
    /// Set by the view and invoked after the search filter is applied or cleared, so the grid
    /// returns to its first row. When it is null, nothing scrolls.
    /// </summary>
    public Action? ScrollToTopRequested { get; set; }

    /// <summary>
    /// The controller raises this event for every component, so events for other components are
    /// dropped first. The rest is posted to the UI thread because it changes bound properties and
    /// the tree collections, which means it runs after the raising call has returned.
    /// </summary>
    private void OnDeviceStatusChanged(Guid componentId, DeviceEvent deviceEvent, DeviceParameters? deviceData)
    {
        if (componentId != ComponentId)
        {
            return;
        }

        Avalonia.Threading.Dispatcher.UIThread.Post(() =>
        {
            switch (deviceEvent)
            {
                case DeviceEvent.PingSuccess:
                {
                    // A successful ping ends any shown operation and may start or resume loading
                    // incomplete data, which TryResumeIncompleteConfigLoad allows only in the
                    // Connected status set here.
                    DeviceOnlineStatus = DeviceOnlineStatus.Connected;
                    FinishOperation();
                    TryResumeIncompleteConfigLoad();

                    break;
                }
                case DeviceEvent.DeviceOnline:
                {
                    // Loading state and any pending retry are dropped. The tree is built only
                    // while the source still has no columns, so a repeated DeviceOnline leaves the
                    // existing tree and its expansion intact.
                    DeviceOnlineStatus = DeviceOnlineStatus.Online;
                    CancelPendingConfigLoadRetry();
                    IsConfigLoading = false;
                    OnPropertyChanged(nameof(IsConfigLoading));
                    OnPropertyChanged(nameof(ShowPrgLoadingHint));
                    if (TreeSource.Columns.Count == 0)
                    {
                        InitTreeSource();
                    }

                    FinishOperation();
                    
                    break;
                }
                case DeviceEvent.DeviceOffline:
                {
                    DeviceOnlineStatus = DeviceOnlineStatus.Offline;
                    CancelPendingConfigLoadRetry();
                    FinishOperation();

                    break;
                }

                case DeviceEvent.WriteSuccess:
                {
                    // The values in the event update only the DeviceValue of matching nodes;
                    // prepared values stay. The component is then marked modified and saved.
                    // Without data, only the progress bar is cleared.
                    if (deviceData != null)
                    {
                        UpdateDeviceValues(deviceData);
                        MarkModified();

                        _controller.Save(ComponentId);
                    }

                    FinishOperation();

                    break;
                }

                case DeviceEvent.MeasurementsReceived:
                {
                    // Measurements arrive repeatedly while polling is on and do not end any
                    // operation, so FinishOperation is not called here.
                    if (deviceData != null)
                    {
                        UpdateRuntimeValues(deviceData);
                    }

                    break;
                }

                case DeviceEvent.RebootStarted:
                {
                    // Reboot progress is started from the event, so the bar appears whenever the
                    // controller reports a reboot for this component.
                    StartOperation(DeviceOperation.Reboot, Resources.ProgressBarTitleReboot);

                    break;
                }

                case DeviceEvent.RebootCompleted:
                {
                    FinishOperation();
                    _notificationService.ShowSuccess(NotificationResources.RebootCompleted);

                    break;
                }

                case DeviceEvent.ConfigurationLoadingStarted:
                {
                    // ShowPrgLoadingHint is computed from other state and never raises its own
                    // change, so it is announced by hand.
                    StartOperation(DeviceOperation.LoadConfiguration, Resources.ProgressBarTitleLoadPrg);
                    OnPropertyChanged(nameof(ShowPrgLoadingHint));
                    
                    break;
                }

                case DeviceEvent.ConfigurationLoadingCompleted:
                {
                    // A successful load stops any pending retry and re-runs OnModelLoaded. That
                    // either builds the tree from the now complete model or, if data is still
                    // missing, joins or starts another load.
                    CancelPendingConfigLoadRetry();
                    FinishOperation();
                    OnModelLoaded();

                    break;
                }

                case DeviceEvent.ConfigurationLoadingFailed:
                {
                    CurrentActiveOperation = DeviceOperation.None;
                    // IsConfigLoading stays true when there is no model or the data is still
                    // incomplete; the retry scheduler sets it back to false if no retry can be
                    // armed.
                    IsConfigLoading = _model?.IncompleteData ?? true;
                    ScheduleIncompleteConfigLoadRetry();

                    break;
                }
            }

            // Runs after every event, including ones no case handles, so the command buttons
            // always follow the new state.
            RefreshCommands();
        });
    }

    /// <summary>
    /// Sets the values bound to the progress bar. CurrentActiveOperation also feeds
    /// CanExecuteForOperation, so while it is set, only the command for the same operation stays
    /// enabled.
    /// </summary>
    private void StartOperation(DeviceOperation operation, string progressBarTitle)
    {
        CurrentActiveOperation = operation;
        ProgressBarTitle = progressBarTitle;
        IsProgressBarVisible = true;
    }

    /// <summary>
    /// Clears the active operation and hides the bar; the change of CurrentActiveOperation
    /// re-queries commands through OnCurrentActiveOperationChanged.
    /// </summary>
    private void FinishOperation()
    {
        CurrentActiveOperation = DeviceOperation.None;
        IsProgressBarVisible = false;
    }

    /// <summary>
    /// Generated commands re-query CanExecute only when told. Call this after any change to the
    /// online status, the active operation or the device service. The clear and expand/collapse
    /// commands are not included.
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
    /// Cached result of the last prepared-values scan. CanExecuteWrite reads it instead of walking
    /// the whole tree on every CanExecute query.
    /// </summary>
    private bool _hasAnyPreparedValidValues;

    /// <summary>
    /// Scans every node, including those hidden by search, and sorts the result into none, all
    /// valid, or with at least one invalid. For example, three prepared values with one invalid
    /// give WithInvalid, enable clearing, and still enable writing because two are valid.
    /// </summary>
    private async Task NotifyAltaAboutPreparedValues()
    {
        var preparedParameters = CollectAllPreparedParameters();

        PreparedValuesState state = preparedParameters.Count == 0
            ? PreparedValuesState.None
            : preparedParameters.Any(x => !x.IsValid)
                ? PreparedValuesState.WithInvalid
                : PreparedValuesState.AllValid;

        CanExecuteClearPreparedValues = state != PreparedValuesState.None;
        _hasAnyPreparedValidValues = preparedParameters.Any(x => x.IsValid);

        OnPropertyChanged(nameof(IsWriteEnabled));
        WriteValuesCommand.NotifyCanExecuteChanged();

        await _controller.BroadcastPreparedValuesChangedAsync(ComponentId, state);
    }

    /// <summary>
    /// Bound value that is true only while the model reports incomplete data and no load is in
    /// progress. It is false when there is no model.
    /// </summary>
    public bool ShowPrgLoadingHint => _model?.IncompleteData == true && !IsConfigLoading;

    /// <summary>
    /// Builds the grid from the model's catalogues, leaving out hidden ones and ones without data.
    /// _allRootNodes keeps the full set for search and tree-wide operations. _rootNodes is a
    /// separate observable copy that is bound to the grid and refilled by search, expand and
    /// collapse.
    /// </summary>
    public void InitTreeSource()
    {
        _allRootNodes = _model?.Parameters?.Catalogues?
            .Where(c => c.AccessRights != AccessRights.Hidden && c.HasData)
            .Select(c => new CatalogueNode(c))
            .ToList() ?? new();

        _rootNodes = new(_allRootNodes);

        SubscribeToParameterChanges(_allRootNodes);

        // The source keeps _rootNodes itself, so later Clear and Add calls on that collection
        // update the grid without rebuilding the source.
        var source = new HierarchicalTreeDataGridSource<ParameterNode>(_rootNodes);

        // The expander column takes the children, a has-children test and the IsExpanded binding
        // from each node; a null or empty child list shows no expander. The string keys name data
        // templates that the view has to provide.
        source.Columns.Add(new HierarchicalExpanderColumn<ParameterNode>(
            new TemplateColumn<ParameterNode>(Resources.HeaderParameter, "CatalogueNameTemplate",
                options: new TemplateColumnOptions<ParameterNode> { MinWidth = new GridLength(100, GridUnitType.Pixel) },
                width: new GridLength(2, GridUnitType.Star)),
            x => x.Children,
            x => x.Children != null && x.Children.Count > 0,
            x => x.IsExpanded));
        source.Columns.Add(
           new TemplateColumn<ParameterNode>(Resources.HeaderDeviceValue, "DeviceValueSelector",
           width: new GridLength(1, GridUnitType.Star), options: new TemplateColumnOptions<ParameterNode> { MinWidth = new GridLength(190, GridUnitType.Pixel) }));
        source.Columns.Add(
            new TemplateColumn<ParameterNode>(Resources.HeaderPreparedValue, "PreparedValueSelector",
            width: new GridLength(1, GridUnitType.Star),options: new TemplateColumnOptions<ParameterNode> { MinWidth = new GridLength(210, GridUnitType.Pixel) }));
        source.Columns.Add(
            new TemplateColumn<ParameterNode>(Resources.HeaderRange, "RangeValueSelector",
            width: new GridLength(1, GridUnitType.Star), options: new TemplateColumnOptions<ParameterNode>() { MinWidth = new GridLength(100, GridUnitType.Pixel) }));
        source.Columns.Add(new TemplateColumn<ParameterNode>(Resources.HeaderFactoryValue, "FactoryValueSelector",
            width: new GridLength(1, GridUnitType.Star), options: new TemplateColumnOptions<ParameterNode>() { MinWidth = new GridLength(180, GridUnitType.Pixel) }));

        TreeSource = source;

        // Multiple selection lets the context menu clear several prepared values at once. Each
        // change copies the selection into _selectedItems and uses an empty list when there are no
        // selected items.
        var selection = new TreeDataGridRowSelectionModel<ParameterNode>(TreeSource)
        {
            SingleSelect = false
        };

        selection.SelectionChanged += (sender, e) =>
        {
            var selectedItems = selection.SelectedItems?.Cast<ParameterNode>().ToList();

            if (selectedItems == null)
            {
                selectedItems = new();
            }

            _selectedItems = selectedItems;
        };


        Selection = selection;

        // The same model is both bound as Selection and assigned to the source, so both refer to
        // one selection.
        TreeSource.Selection = selection;

        // TreeSource has a private setter with no change notification, so the view learns of the
        // new source only from this call.
        OnPropertyChanged(nameof(TreeSource));
    }

    /// <summary>
    /// Starts as an empty source with no columns. The DeviceOnline handler uses that zero column
    /// count to tell that the tree has never been built.
    /// </summary>
    public HierarchicalTreeDataGridSource<ParameterNode> TreeSource { get; private set; } = new(Array.Empty<ParameterNode>());

    /// <summary>
    /// Recursive over Children. UnsubscribeFromParameterChanges uses the same walk, so OnClosing
    /// detaches the same nodes that were attached here.
    /// </summary>
    private void SubscribeToParameterChanges(IEnumerable<ParameterNode> nodes)
    {
        foreach (var node in nodes)
        {
            node.ParameterChanged += OnParameterChanged;

            if (node.Children != null && node.Children.Count > 0)
            {
                SubscribeToParameterChanges(node.Children);
            }
        }
    }

    private void UnsubscribeFromParameterChanges(IEnumerable<ParameterNode> nodes)
    {
        foreach (var node in nodes)
        {
            node.ParameterChanged -= OnParameterChanged;

            if (node.Children != null && node.Children.Count > 0)
            {
                UnsubscribeFromParameterChanges(node.Children);
            }
        }
    }

    /// <summary>
    /// Any edit marks the document modified and recomputes the prepared-values state. The returned
    /// task is not awaited, so the broadcast can finish after this handler returns.
    /// </summary>
    private void OnParameterChanged(ParameterNode node)
    {
        MarkModified();
        NotifyAltaAboutPreparedValues();
    }

    /// <summary>
    /// Snapshot of the grid selection, replaced on every SelectionChanged and read by the
    /// context-menu command.
    /// </summary>
    protected List<ParameterNode> _selectedItems = new();
    public TreeDataGridRowSelectionModel<ParameterNode>? Selection { get; set; }

    private List<ParameterNode> GetSelectedItems() => _selectedItems;

    [ObservableProperty]
    private string _progressBarTitle = string.Empty;

    /// <summary>
    /// Runs when the model is first loaded and after each completed configuration load. If the data
    /// is incomplete and the model is not ready, it only refreshes the status and joins or starts a
    /// load, leaving the tree untouched. Otherwise it builds the tree, marks the view modified and
    /// publishes the prepared-values state.
    /// </summary>
    protected override void OnModelLoaded()
    {
        IsConfigLoading = _model?.IncompleteData == true && !_model.IsReady;

        UpdateUIFromModel();
        ValidateAfterLoad();

        if (IsConfigLoading)
        {
            HandleIncompleteConfigLoading();
            return;
        }

        InitTreeSource();
        MarkModified();
        _ = NotifyAltaAboutPreparedValues();
    }

    protected override void UpdateUIFromModel()
    {
        if (_model == null) return;

        UpdateStateFromService();
    }

    /// <summary>
    /// Copies the online status and ping state from the device service. When the component has no
    /// service, the current values are kept.
    /// </summary>
    private void UpdateStateFromService()
    {
        var deviceService = _controller.GetDeviceService(ComponentId);
        if (deviceService != null)
        {
            DeviceOnlineStatus = deviceService.OnlineStatus;
            IsPingActive = deviceService.PingActive;
        }
    }

    /// <summary>
    /// If the device service already has a load scheduled, this only shows progress for it, so no
    /// second load is requested; otherwise it starts one. It does nothing when there is no device
    /// service.
    /// </summary>
    private void HandleIncompleteConfigLoading()
    {
        var deviceService = _controller.GetDeviceService(ComponentId);
        if (deviceService == null)
        {
            return;
        }

        if (IsConfigLoadAlreadyInProgress(deviceService))
        {
            StartOperation(DeviceOperation.LoadConfiguration, Resources.ProgressBarTitleLoadPrg);
            return;
        }

        LoadPrg();
    }

    /// <summary>
    /// Called after a successful ping and when a retry timer fires. A load starts only if the data
    /// is still incomplete, a device service exists, no other operation is active and the device is
    /// Connected. When the data is complete, any pending retry is cancelled instead.
    /// </summary>
    private void TryResumeIncompleteConfigLoad()
    {
        if (_model?.IncompleteData != true)
        {
            CancelPendingConfigLoadRetry();
            return;
        }

        var deviceService = _controller.GetDeviceService(ComponentId);
        if (deviceService == null)
        {
            return;
        }

        // Returning here keeps a running read, write or reboot from being interrupted; the next
        // ping success tries again.
        if (CurrentActiveOperation != DeviceOperation.None)
        {
            return;
        }

        if (deviceService.OnlineStatus != DeviceOnlineStatus.Connected)
        {
            return;
        }

        // Any pending timer is cancelled first so it cannot start a second attempt. Because
        // cancelling can reset IsConfigLoading to false, the flag is set after it.
        CancelPendingConfigLoadRetry();
        IsConfigLoading = true;

        if (IsConfigLoadAlreadyInProgress(deviceService))
        {
            StartOperation(DeviceOperation.LoadConfiguration, Resources.ProgressBarTitleLoadPrg);
            return;
        }

        LoadPrg();
    }

    /// <summary>
    /// After a failed load, arms one delayed retry while the data is incomplete and the device is
    /// Connected. In every other case the loading state is cleared so the hint can show.
    /// </summary>
    private void ScheduleIncompleteConfigLoadRetry()
    {
        if (_model?.IncompleteData != true)
        {
            IsConfigLoading = false;
            OnPropertyChanged(nameof(ShowPrgLoadingHint));
            return;
        }

        var deviceService = _controller.GetDeviceService(ComponentId);
        if (deviceService == null || deviceService.OnlineStatus != DeviceOnlineStatus.Connected)
        {
            IsConfigLoading = false;
            OnPropertyChanged(nameof(ShowPrgLoadingHint));
            return;
        }

        // The token is captured in a local so that the background task checks the token of its own
        // timer even after the field is replaced or cleared.
        _configLoadRetryCts = new CancellationTokenSource();
        var retryCts = _configLoadRetryCts;
        var retryToken = _configLoadRetryCts.Token;

        _ = Task.Run(async () =>
        {
            try
            {
                // Waits off the UI thread. Cancelling during the wait throws
                // OperationCanceledException, which the empty catch below absorbs.
                await Task.Delay(ConfigLoadRetryDelay, retryToken);

                if (retryToken.IsCancellationRequested)
                {
                    return;
                }

                // The field is cleared on the UI thread before TryResumeIncompleteConfigLoad runs,
                // so that method sees no pending retry. For example, after a failed load at time
                // zero, the next attempt starts about three seconds later if the device is still
                // Connected and idle.
                await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                {
                    _configLoadRetryCts?.Dispose();
                    _configLoadRetryCts = null;
                    TryResumeIncompleteConfigLoad();
                });
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // A newer retry armed meanwhile keeps its own source.
                if (retryToken.IsCancellationRequested && _configLoadRetryCts == retryCts)
                {
                    _configLoadRetryCts?.Dispose();
                    _configLoadRetryCts = null;
                }
            }
        });
    }

    /// <summary>
    /// Stops a waiting retry task. The loading flag and hint are reset only when a retry was
    /// actually pending; otherwise nothing changes.
    /// </summary>
    private void CancelPendingConfigLoadRetry()
    {
        if (_configLoadRetryCts == null)
        {
            return;
        }

        _configLoadRetryCts.Cancel();
        _configLoadRetryCts.Dispose();
        _configLoadRetryCts = null;
        IsConfigLoading = false;
        OnPropertyChanged(nameof(ShowPrgLoadingHint));
    }

    /// <summary>
    /// Asks the device service whether a configuration load is already queued, so callers can show
    /// progress for it instead of requesting another.
    /// </summary>
    private static bool IsConfigLoadAlreadyInProgress(ConfigurationEditor.Application.Services.DeviceManaging.IDeviceService deviceService)
    {
        return deviceService.IsOperationScheduled(
            ConfigurationEditor.Application.Services.DeviceOperations.DeviceOperationType.ConfigurationLoading);
    }

    /// <summary>
    /// Requests a configuration load with a fresh token kept in _currentOperationCts, so the read
    /// and write commands can cancel it. Progress and completion reach the view through the status
    /// events, not through the returned result.
    /// </summary>
    private async Task LoadPrg()
    {
        _currentOperationCts = new CancellationTokenSource();

        try
        {
            await _controller.LoadDeviceConfigAsync(ComponentId, _currentOperationCts.Token);
        }
        finally
        {
            _currentOperationCts?.Dispose();
            _currentOperationCts = null;
        }
    }

    private void ValidateAfterLoad()
    {
    }

    /// <summary>
    /// Undoes what the constructor and InitTreeSource set up: the retry timer, the node
    /// subscriptions and the controller event. It then cancels a running operation and stops
    /// polling if this view turned it on.
    /// </summary>
    public override void OnClosing()
    {
        base.OnClosing();
        CancelPendingConfigLoadRetry();
        
        if (_rootNodes != null)
        {
            UnsubscribeFromParameterChanges(_rootNodes);
        }
        
        _controller.DeviceStatusChanged -= OnDeviceStatusChanged;
        _currentOperationCts?.Cancel();
        _currentOperationCts?.Dispose();
        _currentOperationCts = null;

        var deviceService = _controller.GetDeviceService(ComponentId);
        if (deviceService != null && IsPollingActive)
        {
            deviceService.StopPolling();
        }
    }

    /// <summary>
    /// True while a configuration load for incomplete data is expected or running;
    /// ShowPrgLoadingHint reads it.
    /// </summary>
    [ObservableProperty]
    private bool _isConfigLoading;

    /// <summary>
    /// Flipped by TogglePolling before the controller call. OnClosing uses it to stop polling.
    /// </summary>
    [ObservableProperty]
    private bool _isPollingActive;

    [ObservableProperty]
    private DeviceOnlineStatus _deviceOnlineStatus;

    [ObservableProperty]
    private bool _isPingActive;

    /// <summary>
    /// The operation shown in the progress bar; None when idle. Each change re-queries which
    /// commands are enabled.
    /// </summary>
    [ObservableProperty]
    private DeviceOperation _currentActiveOperation;

    [ObservableProperty]
    private bool _isProgressBarVisible;

    /// <summary>
    /// Only the Connected status counts as online here; Online and Offline both give false.
    /// </summary>
    public bool IsDeviceOnline => DeviceOnlineStatus == DeviceOnlineStatus.Connected;

    /// <summary>
    /// Bound to the grid. It holds either all roots or the search matches, and search, expand and
    /// collapse empty and refill it.
    /// </summary>
    private ObservableCollection<CatalogueNode> _rootNodes = new();
    /// <summary>
    /// The complete list of visible catalogues. Collecting, resetting and searching start from it,
    /// so nodes hidden by a search are included.
    /// </summary>
    private List<CatalogueNode> _allRootNodes = new();
    /// <summary>
    /// Возвращает корневые узлы для операций Expand/Collapse:
    /// при активном поиске — только отфильтрованные, иначе — полный список.
    /// </summary>
    private List<CatalogueNode> GetActiveRoots()
    {
        // При поиске _rootNodes содержит отфильтрованный список (производная коллекция),
        // без поиска _rootNodes === _allRootNodes.
        if (!string.IsNullOrEmpty(_searchText))
        {
            // A copy is returned because callers clear _rootNodes before they iterate the result;
            // returning the collection itself would leave them nothing to re-add.
            return _rootNodes.ToList();
        }

        return _allRootNodes;
    }

    /// <summary>
    /// IsDeviceOnline and the command states depend on the status, so both are refreshed and the
    /// prepared-values state is republished. Posting delays this until the current UI work has
    /// finished.
    /// </summary>
    partial void OnDeviceOnlineStatusChanged(DeviceOnlineStatus value)
    {
        Avalonia.Threading.Dispatcher.UIThread.Post(() =>
        {
            OnPropertyChanged(nameof(IsDeviceOnline));
            RefreshCommands();
            _ = NotifyAltaAboutPreparedValues();
        });
    }

    partial void OnCurrentActiveOperationChanged(DeviceOperation value)
    {
        Avalonia.Threading.Dispatcher.UIThread.Post(() => { RefreshCommands(); });
    }

    [RelayCommand]
    private async Task ExpandAll()
    {
        // This check runs inside the command rather than as its CanExecute, so the button stays
        // enabled and the call does nothing when every expandable catalogue is already open.
        if (!CanExpandAll()) return;

        // Roots are removed from the bound collection, expanded recursively and added back, so the
        // grid recreates their rows with the new expansion state in one pass at Render priority.
        await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
        {
            var activeRoots = GetActiveRoots();
            _rootNodes.Clear();
            ExpandModelsRecursively(activeRoots);

            foreach (var root in activeRoots)
                _rootNodes.Add(root);
        }, Avalonia.Threading.DispatcherPriority.Render);
    }

    [RelayCommand]
    private async Task CollapseAll()
    {
        if (!CanCollapseAll()) return;

        await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
        {
            var activeRoots = GetActiveRoots();
            _rootNodes.Clear();
            // Collapsing walks AllChildren and uses SetIsExpandedDirectly, while expanding walks
            // Children and uses the IsExpanded setter.
            CollapseModelsRecursively(activeRoots);

            foreach (var root in activeRoots)
                _rootNodes.Add(root);
        }, Avalonia.Threading.DispatcherPriority.Render);
    }

    private bool CanExpandAll() => !AreAllExpanded(GetActiveRoots());

    private bool CanCollapseAll() => !AreAllCollapsed(GetActiveRoots());

    /// <summary>
    /// Looks only at expandable CatalogueNode items, at any depth, and returns false at the first
    /// closed one. An empty list counts as all expanded, so ExpandAll does nothing on an empty
    /// tree.
    /// </summary>
    private bool AreAllExpanded(IEnumerable<ParameterNode> nodes)
    {
        foreach (var node in nodes.OfType<CatalogueNode>())
        {
            if (node.IsExpandable)
            {
                if (!node.IsExpanded) return false;
                if (node.Children.Count > 0 && !AreAllExpanded(node.Children)) return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Mirror of AreAllExpanded: returns false at the first expandable catalogue that is open at
    /// any depth, and true for an empty list.
    /// </summary>
    private bool AreAllCollapsed(IEnumerable<ParameterNode> nodes)
    {
        foreach (var node in nodes.OfType<CatalogueNode>())
        {
            if (node.IsExpandable)
            {
                if (node.IsExpanded) return false;
                if (node.Children.Count > 0 && !AreAllCollapsed(node.Children)) return false;
            }
        }

        return true;
    }

    private static void ExpandModelsRecursively(IEnumerable<ParameterNode> nodes)
    {
        foreach (var node in nodes)
        {
            if (node is CatalogueNode catalogueNode)
            {
                catalogueNode.IsExpanded = true;
                ExpandModelsRecursively(catalogueNode.Children);
            }
        }
    }

    private static void CollapseModelsRecursively(IEnumerable<ParameterNode> nodes)
    {
        foreach (var node in nodes)
        {
            if (node is CatalogueNode catalogueNode)
            {
                catalogueNode.SetIsExpandedDirectly(false);
                CollapseModelsRecursively(catalogueNode.AllChildren);
            }
        }
    }

    [RelayCommand(CanExecute = nameof(CanTogglePolling))]
    private async Task TogglePolling()
    {
        // The flag is flipped before the controller call, so the bound view shows the new state at
        // once.
        IsPollingActive = !IsPollingActive;

        // A call that fails sets the flag back to the state polling is really in.
        if (IsPollingActive)
        {
            if (await _controller.StartPolling(ComponentId) == OperationResult.Failed) IsPollingActive = false;
        }
        else
        {
            if (await _controller.StopPolling(ComponentId) == OperationResult.Failed) IsPollingActive = true;
        }
    }

    /// <summary>
    /// Polling can be toggled while the device is Connected or Offline, but not while any operation
    /// is active or when the component has no device service.
    /// </summary>
    private bool CanTogglePolling()
    {
        var deviceService = _controller.GetDeviceService(ComponentId);
        if (deviceService == null) return false;

        return (deviceService.OnlineStatus == DeviceOnlineStatus.Connected ||
                deviceService.OnlineStatus == DeviceOnlineStatus.Offline) &&
               CurrentActiveOperation == DeviceOperation.None;
    }

    [RelayCommand(CanExecute = nameof(CanExecuteRead), AllowConcurrentExecutions = true)]
    private async Task ReadValues()
    {
        // A non-null token source means an operation is running. Pressing read again cancels it in
        // the controller and locally instead of starting a second read. AllowConcurrentExecutions
        // lets this second call run while the first is still awaiting.
        if (_currentOperationCts != null)
        {
            FinishOperation();
            _controller.CancelCurrentOperation(ComponentId);
            _currentOperationCts?.Cancel();
            _currentOperationCts?.Dispose();
            _currentOperationCts = null;

            return;
        }

        StartOperation(DeviceOperation.Read, Resources.ProgressBarTitleReadValues);
        _currentOperationCts = new CancellationTokenSource();
        var operationCts = _currentOperationCts;

        try
        {
            var result = await _controller.ReadDeviceConfigAsync(ComponentId, _currentOperationCts.Token);

            // Only success is reported to the user; a cancelled or any other result ends without a
            // message.
            switch (result.Result)
            {
                case OperationResult.Success:
                    _notificationService.ShowSuccess(NotificationResources.DeviceParametersReadCompleted);
                    break;
                case OperationResult.Cancelled:
                default:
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

    /// <summary>
    /// Enabled only when the device is Connected and either idle or already running this same
    /// operation, which keeps that operation's button usable as its cancel action. For example,
    /// during a Write the write button stays enabled while read and reboot are disabled.
    /// </summary>
    private bool CanExecuteForOperation(DeviceOperation operation)
    {
        var deviceService = _controller.GetDeviceService(ComponentId);
        return deviceService != null &&
               deviceService.OnlineStatus == DeviceOnlineStatus.Connected &&
               (CurrentActiveOperation == DeviceOperation.None || CurrentActiveOperation == operation);
    }

    private bool CanExecuteRead() => CanExecuteForOperation(DeviceOperation.Read);

    [RelayCommand(CanExecute = nameof(CanExecuteWrite), AllowConcurrentExecutions = true)]
    private async Task WriteValues()
    {
        // Same cancel-on-second-press rule as ReadValues.
        if (_currentOperationCts != null)
        {
            FinishOperation();
            _controller.CancelCurrentOperation(ComponentId);
            _currentOperationCts?.Cancel();
            _currentOperationCts?.Dispose();
            _currentOperationCts = null;
            return;
        }

        var preparedParameters = CollectAllPreparedParameters();
        if (preparedParameters.Count == 0)
        {
            return;
        }

        // Only valid prepared values are ever sent. For example, five prepared values with two
        // invalid give three to write once the user confirms.
        var validParameters = preparedParameters.Where(p => p.IsValid).Select(p => p.Parameter).ToList();
        var hasInvalidParameters = validParameters.Count < preparedParameters.Count;

        if (validParameters.Count == 0)
        {
            return;
        }

        if (hasInvalidParameters)
        {
            // ShowConfirmationAsync returns false when there is no main window, which also
            // abandons the write.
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
    /// Writes, then reads the same parameters back to refresh their device values, then clears only
    /// the valid prepared values, so invalid entries stay in place for correction.
    /// </summary>
    private async Task WriteParametersToDevice(List<Parameter> parameters)
    {
        StartOperation(DeviceOperation.Write, Resources.ProgressBarTitleWriteValues);
        _currentOperationCts = new CancellationTokenSource();

        try
        {
            var writeResult = await _controller.WriteDeviceParametersAsync(ComponentId, parameters, _currentOperationCts.Token);
            if (writeResult == OperationResult.Cancelled)
            {
                FinishOperation();
                return;
            }

            // The token source is null here if a second press cancelled the write while it was
            // awaited; the read-back is then skipped.
            if (_currentOperationCts == null)
            {
                return;
            }

            await _controller.ReadDeviceParametersAsync(ComponentId, parameters, _currentOperationCts.Token);
            ResetValidPreparedValues();
            _controller.Save(ComponentId);
            _notificationService.ShowSuccess(NotificationResources.DeviceParametersWriteCompleted);
        }
        catch (OperationCanceledException)
        {
            // Write отменён пользователем — ничего не делаем
        }
        finally
        {
            _currentOperationCts?.Dispose();
            _currentOperationCts = null;
            FinishOperation();
        }
    }

    /// <summary>
    /// Also requires at least one valid prepared value, taken from the cached scan rather than the
    /// tree.
    /// </summary>
    private bool CanExecuteWrite() => CanExecuteForOperation(DeviceOperation.Write) && _hasAnyPreparedValidValues;

    /// <summary>
    /// Bound value; NotifyAltaAboutPreparedValues raises its change notification.
    /// </summary>
    public bool IsWriteEnabled => CanExecuteWrite();

    [RelayCommand(CanExecute = nameof(CanExecuteReboot))]
    private async Task RebootDevice()
    {
        // The request only gets a cancellable token here. The RebootStarted and RebootCompleted
        // events drive the progress bar and the completion message.
        _currentOperationCts = new CancellationTokenSource();

        try
        {
            await _controller.RebootDeviceAsync(ComponentId, _currentOperationCts.Token);
        }
        finally
        {
            _currentOperationCts?.Dispose();
            _currentOperationCts = null;
        }
    }

    private bool CanExecuteReboot() => CanExecuteForOperation(DeviceOperation.Reboot);

    [RelayCommand(CanExecute = nameof(CanExecuteFactoryReset), AllowConcurrentExecutions = false)]
    private async Task FactoryReset()
    {
        // Asks for confirmation first, then writes the default of every read-write parameter as
        // its prepared value.
        var confirmed = await ShowConfirmationAsync(Resources.ConfirmationFactoryResetTitle, Resources.ConfirmationFactoryResetMessage);
        if (!confirmed)
        {
            return;
        }

        var parameters = CollectDefaultParameters();
        if (parameters.Count == 0)
        {
            return;
        }

        await WriteDefaultParametersToDevice(parameters);
    }

    /// <summary>
    /// Passing None means the command is enabled only while the device is Connected and no
    /// operation at all is running.
    /// </summary>
    private bool CanExecuteFactoryReset() => CanExecuteForOperation(DeviceOperation.None);


    private async Task WriteDefaultParametersToDevice(List<Parameter> parameters)
    {
        // No token source is stored here, so the read and write commands have nothing to cancel
        // during a factory reset. Every exception is caught, and finally always hides the progress
        // bar.
        StartOperation(DeviceOperation.FactoryReset, Resources.ProgressBarTitleFactoryReset);

        try
        {
            var writeResult = await _controller.WriteDeviceParametersAsync(ComponentId, parameters);
            if (writeResult == OperationResult.Cancelled)
            {
                FinishOperation();
                return;
            }

            await _controller.ReadDeviceParametersAsync(ComponentId, parameters);
            _controller.Save(ComponentId);
            _notificationService.ShowSuccess(NotificationResources.FactoryResetCompleted);
        }
        catch (Exception ex)
        {
            // Сброс не удался — ошибка уходит в канал ошибок
            await _errorChannel.Send(ex);
        }
        finally
        {
            FinishOperation();
        }
    }

    /// <summary>
    /// Builds deep copies, so the nodes' own prepared values stay untouched. Only read-write nodes
    /// that have a default are included. Catalogues are walked through AllChildren, so a search
    /// filter does not drop any parameter.
    /// </summary>
    private List<Parameter> CollectDefaultParameters()
    {
        var result = new List<Parameter>();

        void CollectRecursive(ParameterNode node)
        {
            if (node.Parameter != null && node.Parameter.DefaultValue != null &&
                node.AccessRights == AccessRights.ReadWrite)
            {
                var paramCopy = DeviceAggregate.DeepCopyParameter(node.Parameter);
                paramCopy.PreparedValue = paramCopy.DefaultValue;

                // For enum parameters the default is an EnumOption, so both the selected option
                // and the device option are set to it as well.
                if (node.Parameter.GetType() == typeof(EnumParameter))
                {
                    ((EnumParameter)paramCopy).SelectedOption = (EnumOption?)paramCopy.DefaultValue;
                    ((EnumParameter)paramCopy).SelectedDeviceOption = (EnumOption?)paramCopy.DefaultValue;
                }

                result.Add(paramCopy);
            }

            var children = node is CatalogueNode catalogue ? catalogue.AllChildren : node.Children;
            foreach (var child in children)
            {
                CollectRecursive(child);
            }
        }

        foreach (var rootNode in _allRootNodes)
        {
            CollectRecursive(rootNode);
        }

        return result;
    }

    [RelayCommand(CanExecute = nameof(CanExecuteClearPreparedValues))]
    private void ClearPreparedValues()
    {
        ResetAllPreparedValues();
    }

    [RelayCommand]
    private void ContextMenuClearPreparedValue()
    {
        // Clears the prepared value only on selected nodes that have one, then clears the grid
        // selection. It does nothing when nothing is selected.
        var selectedItems = GetSelectedItems();
        if (!selectedItems.Any()) return;

        foreach (var item in selectedItems.Where(n => n.IsPrepared))
        {
            item.ClearPreparedValue();
        }

        Selection?.Clear();
    }

    [ObservableProperty]
    private bool _canExecuteClearPreparedValues;

    /// <summary>
    /// Keeps the clear command's enabled state in step with this property, which
    /// NotifyAltaAboutPreparedValues sets.
    /// </summary>
    partial void OnCanExecuteClearPreparedValuesChanged(bool value)
    {
        ClearPreparedValuesCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Walks every node of _allRootNodes, including those hidden by search, and clears all prepared
    /// values.
    /// </summary>
    private void ResetAllPreparedValues()
    {
        foreach (var node in _allRootNodes)
        {
            ResetPreparedValuesRecursively(node, false);
        }

        MarkModified();
    }

    /// <summary>
    /// Walks every node of _allRootNodes and clears only the valid prepared values, leaving invalid
    /// ones in place.
    /// </summary>
    private void ResetValidPreparedValues()
    {
        foreach (var node in _allRootNodes)
        {
            ResetPreparedValuesRecursively(node, true);
        }

        MarkModified();
    }

    /// <summary>
    /// A prepared node is cleared when validOnly is false or the node is valid; enum nodes also
    /// drop their selected option. Catalogues are walked through AllChildren, so nodes hidden by
    /// search are reached.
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

        var children = node is CatalogueNode catalogue ? catalogue.AllChildren : node.Children;
        foreach (var child in children)
        {
            ResetPreparedValuesRecursively(child, validOnly);
        }
    }

    /// <summary>
    /// Matches incoming parameters to nodes by address and name and copies only DeviceValue. It
    /// starts from _allRootNodes and follows AllChildren, so nodes hidden by search are reached.
    /// </summary>
    private void UpdateDeviceValues(DeviceParameters parameters)
    {
        var parameterLookup = BuildParameterLookup(parameters);

        foreach (var node in _allRootNodes)
        {
            UpdateNodeRecursively(node, parameterLookup);
        }
    }

    private void UpdateRuntimeValues(DeviceParameters parameters)
    {
        // Обновление runtime-данных (напр., давление) — только обновляем DeviceValue,
        // не трогаем PreparedValue (чтобы не сбрасывать введённые пользователем значения)
        UpdateDeviceValues(parameters);
    }

    /// <summary>
    /// Used both for the command state and for writing. Each entry pairs a prepared parameter with
    /// its validity at the time of the scan.
    /// </summary>
    private List<PreparedParameterInfo> CollectAllPreparedParameters()
    {
        var result = new List<PreparedParameterInfo>();

        void CollectRecursive(ParameterNode node)
        {
            if (node.Parameter != null && node.IsPrepared)
            {
                result.Add(new PreparedParameterInfo(node.Parameter, node.IsValid()));
            }

            var children = node is CatalogueNode catalogue ? catalogue.AllChildren : node.Children;
            foreach (var child in children)
            {
                CollectRecursive(child);
            }
        }

        foreach (var node in _allRootNodes)
        {
            CollectRecursive(node);
        }

        return result;
    }

    /// <summary>
    /// Returns the parameters of every prepared and valid node in tree order, including nodes
    /// hidden by search.
    /// </summary>
    private List<Parameter> CollectDeviceParametersFromUI()
    {
        var parameters = new List<Parameter>();

        foreach (var node in _allRootNodes)
        {
            CollectPreparedParametersRecursively(node, parameters);
        }

        return parameters;
    }

    private void CollectPreparedParametersRecursively(ParameterNode node, List<Parameter> parameters)
    {
        if (node.Parameter != null && node.IsPrepared && node.IsValid())
        {
            parameters.Add(node.Parameter);
        }

        var children = node is CatalogueNode catalogue ? catalogue.AllChildren : node.Children;
        foreach (var child in children)
        {
            CollectPreparedParametersRecursively(child, parameters);
        }
    }

    /// <summary>
    /// The key joins the Modbus address and the name. For example, address 40 and name Gain give
    /// "40:Gain"; the lookup compares keys ignoring case.
    /// </summary>
    private string CreateParameterKey(Parameter param)
    {
        return $"{param.ModbusInfo.Address}:{param.Name}";
    }

    /// <summary>
    /// Flattens all nested catalogues into one dictionary; a later parameter with the same key
    /// replaces an earlier one. Null parameter or child lists are skipped.
    /// </summary>
    private Dictionary<string, Parameter> BuildParameterLookup(DeviceParameters parameters)
    {
        var lookup = new Dictionary<string, Parameter>(StringComparer.OrdinalIgnoreCase);

        void CollectParameters(ParameterCatalogue catalogue)
        {
            if (catalogue.Parameters != null)
            {
                foreach (var param in catalogue.Parameters)
                {
                    var key = CreateParameterKey(param);
                    lookup[key] = param;
                }
            }

            if (catalogue.Children != null)
            {
                foreach (var child in catalogue.Children)
                {
                    CollectParameters(child);
                }
            }
        }

        if (parameters.Catalogues != null)
        {
            foreach (var catalogue in parameters.Catalogues)
            {
                CollectParameters(catalogue);
            }
        }

        return lookup;
    }

    /// <summary>
    /// Catalogue nodes are skipped because only parameter nodes take device values; a node with no
    /// match in the lookup keeps its old value.
    /// </summary>
    private void UpdateNodeRecursively(ParameterNode node, Dictionary<string, Parameter> parameterLookup)
    {
        if (node is not CatalogueNode && node.Parameter != null)
        {
            var key = CreateParameterKey(node.Parameter);
            if (parameterLookup.TryGetValue(key, out var backendParam))
            {
                node.DeviceValue = backendParam.DeviceValue;
            }
        }

        var children = node is CatalogueNode catalogue ? catalogue.AllChildren : node.Children;
        if (children != null && children.Count > 0)
        {
            foreach (var child in children)
            {
                UpdateNodeRecursively(child, parameterLookup);
            }
        }
    }

    private record PreparedParameterInfo(Parameter Parameter, bool IsValid);
    
    [ObservableProperty]
    private bool _isSearchVisible;

    [ObservableProperty]
    private bool _isSearchResultEmpty;

    /// <summary>
    /// Backing field for SearchText. Writing it through the property is what applies or clears the
    /// filter.
    /// </summary>
    private string _searchText = string.Empty;

    /// <summary>
    /// Expanded catalogues captured when a search begins; null when no search is active.
    /// ClearSearchFilter restores from it and then resets it to null.
    /// </summary>
    private HashSet<CatalogueNode>? _expandedBeforeSearch;


    [RelayCommand]
    private void ToggleSearch()
    {
        if (IsSearchVisible)
        {
            // Closing the search clears the text first, which restores the full tree through the
            // SearchText setter.
            SearchText = string.Empty;
        }

        IsSearchVisible = !IsSearchVisible;
    }

    public string SearchText
    {
        get => _searchText;
        set
        {
            // Reacts only to real changes. An empty or null value ends the search, and anything
            // else re-applies the filter.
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
    private void ClearSearch()
    {
        SearchText = string.Empty;
    }

    private void ApplySearchFilter()
    {
        // The snapshot is taken only for the first non-empty text, so typing further characters
        // does not overwrite it with the search's own expanded state.
        if (_expandedBeforeSearch == null)
        {
            _expandedBeforeSearch = new HashSet<CatalogueNode>();
            CollectExpandedNodes(_allRootNodes, _expandedBeforeSearch);
        }

        // Not awaited, and run at Render priority. Each root's ApplySearchFilter decides whether
        // it or a descendant matches, and the matching roots are then fully expanded in the grid.
        Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
        {
            _rootNodes.Clear();

            var matchingRoots = _allRootNodes
                .Where(c => c.ApplySearchFilter(_searchText))
                .ToList();

            ExpandModelsRecursively(matchingRoots);
            foreach (var root in matchingRoots)
            {
                _rootNodes.Add(root);
            }

            IsSearchResultEmpty = _rootNodes.Count == 0;
            ScrollToTopRequested?.Invoke();
        }, Avalonia.Threading.DispatcherPriority.Render);
    }

    private void ClearSearchFilter()
    {
        // Each root clears its own filter and restores its expansion from the snapshot before all
        // roots are added back. The snapshot is then dropped, so the next search takes a fresh
        // one.
        Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
        {
            _rootNodes.Clear();

            foreach (var root in _allRootNodes)
            {
                root.ClearSearchFilter(_expandedBeforeSearch);
            }

            foreach (var root in _allRootNodes)
            {
                _rootNodes.Add(root);
            }

            IsSearchResultEmpty = false;
            _expandedBeforeSearch = null;
            ScrollToTopRequested?.Invoke();
        }, Avalonia.Threading.DispatcherPriority.Render);
    }

    /// <summary>
    /// Collects expanded catalogues at any depth through AllChildren, so nodes under closed or
    /// filtered parents are included.
    /// </summary>
    private static void CollectExpandedNodes(IEnumerable<ParameterNode> nodes, HashSet<CatalogueNode> result)
    {
        foreach (var node in nodes)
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

    private async Task<bool> ShowConfirmationAsync(string title, string message)
    {
        // The dialog needs the desktop main window as its owner. In any other application
        // lifetime, or with no main window, the result is false, as if the user had declined.
        var owner = Avalonia.Application.Current?.ApplicationLifetime
            is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop
            ? desktop.MainWindow
            : null;

        if (owner == null)
        {
            return false;
        }

        var dialog = new ConfirmationDialog
        {
            TitleText = title,
            MessageText = message
        };

        return await dialog.ShowDialog<bool>(owner);
    }
}
