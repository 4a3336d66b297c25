/*
 * Runs a device-connection screen. The user picks TCP or USB, and for TCP either a single address
 * or an address range. A cancellable search streams its results into an observable list, and the
 * selected devices can then be added through the controller. One command both starts and cancels a
 * search, and the two share the token source held in a field. Input is validated first (TCP only),
 * then a strategy chosen from the mode flags is enumerated, devices with a repeated factory number
 * are skipped, and each new one is added on the UI thread. Setters and collection handlers raise
 * change notifications for the computed properties that depend on them.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ConfigurationEditor.Application.Controllers;
using ConfigurationEditor.Application.Services;
using ConfigurationEditor.Application.Services.DeviceFinding;
using ConfigurationEditor.DeviceCommunication;
using ConfigurationEditor.Infrastructure.Adapters.ViewModels.Base;
using ConfigurationEditor.Infrastructure.Details.Helpers;
using ConfigurationEditor.Infrastructure.Properties;
using ConfigurationEditor.Infrastructure.Services;
using EditorModule.MessageSystem;

namespace ConfigurationEditor.Infrastructure.Adapters.ViewModels;

partial class DeviceConnectionViewModel : ValidationViewModel
{
    /// <summary>
    /// The constructor casts the injected IDomainController to this concrete type, so any other
    /// implementation makes construction throw InvalidCastException.
    /// </summary>
    private readonly ConfigurationEditor.Application.Controllers.DeviceController _controller;
    private readonly IFindDevicesService _findDevicesService;
    private readonly IGetDeviceConfigService _getDeviceConfigService;
    private readonly INotificationService _notificationService;

    private ConnectionType _connectionType;
    private DeviceInfoViewModel _selectedDevice;
    private bool _isSearchingDevices;
    private bool _isSingleDeviceMode = true;
    /// <summary>
    /// Null until the first search; each new search disposes and replaces it, and the find/cancel
    /// command cancels through it.
    /// </summary>
    private CancellationTokenSource? _findDeviceCts;

    public ObservableCollection<DeviceInfoViewModel> CurrentFoundDevices { get; } = [];
    public ObservableCollection<DeviceInfoViewModel> SelectedDevices { get; } = [];

    [ObservableProperty] private bool _connectionInterfaceBlockVisible = true;
    [ObservableProperty] private bool _deviceListBlockVisible = true;

    [ObservableProperty]
    private string _ipAddressInput = string.Empty;

    [ObservableProperty]
    private string _ipAddressStartInput = string.Empty;

    [ObservableProperty]
    private string _ipAddressEndInput = string.Empty;

    public DeviceConnectionViewModel(
        IFindDevicesService findDevicesService,
        IGetDeviceConfigService getDeviceConfigService,
        IDomainController controller,
        IValidationService validationService,
        INotificationService notificationService,
        IErrorChannel errorChannel)
        : base(validationService, errorChannel)
    {
        _findDevicesService = findDevicesService;
        _getDeviceConfigService = getDeviceConfigService;
        _notificationService = notificationService;
        _controller = (ConfigurationEditor.Application.Controllers.DeviceController)controller;

        FindDeviceCommand = new RelayCommand(ExecuteFindOrCancel);

        // Enabled only while something is selected; the SelectedDevices handler below re-raises
        // CanExecuteChanged so the button state follows the selection.
        AddDeviceCommand = new AsyncRelayCommand(
            AddDeviceAsync,
            () => SelectedDevices.Count > 0);

        SelectedDevice = null;

        // The selection title and the Add command's enabled state are derived from
        // SelectedDevices, so every add, remove or reset must refresh both.
        SelectedDevices.CollectionChanged +=
            (_, _) =>
            {
                OnPropertyChanged(nameof(SelectedDevicesTitleCount));
                (AddDeviceCommand as IRelayCommand)?.NotifyCanExecuteChanged();
            };

        // These three properties have no backing fields and are computed from CurrentFoundDevices,
        // so bindings only update when they are raised by hand here.
        CurrentFoundDevices.CollectionChanged +=
            (_, _) =>
            {
                OnPropertyChanged(nameof(DeviceListTitle));
                OnPropertyChanged(nameof(AnyDevicesFound));
                OnPropertyChanged(nameof(ShowDeviceList));
            };
    }

    [RelayCommand]
    private void ConnectionInterfaceTextPointerReleased() => ConnectionInterfaceBlockVisible = !ConnectionInterfaceBlockVisible;

    [RelayCommand]
    private void DeviceListTextPointerReleased() => DeviceListBlockVisible = !DeviceListBlockVisible;

    private bool AnyDevicesFound => CurrentFoundDevices.Any();

    /// <summary>
    /// Keeps the list area visible during a search even before anything is found, which is why the
    /// IsSearchingDevices setter also raises this.
    /// </summary>
    public bool ShowDeviceList => AnyDevicesFound || IsSearchingDevices;


    public string DeviceListTitle
    {
        get
        {
            var count = CurrentFoundDevices.Count;

            // FormatPlural is given the count and three resource word forms (singular, genitive
            // singular, genitive plural) and returns the text used after the Found label.
            var deviceWord = PluralHelper.FormatPlural(
                count,
                Resources.Device_Singular,
                Resources.Device_Genitive_Singular,
                Resources.Device_Genitive_Plural
            );

            return $"{Resources.Found} {deviceWord}";
        }
    }

    public string SelectedDevicesTitleCount
    {
        get
        {
            // An empty selection gets its own message instead of a plural phrase built for zero.
            if (!SelectedDevices.Any())
                return Resources.SelectedNoneDevices;

            var count = SelectedDevices.Count;

            var deviceWord = PluralHelper.FormatPlural(
                count,
                Resources.Device_Singular,
                Resources.Device_Genitive_Singular,
                Resources.Device_Genitive_Plural
            );

            return $"{Resources.Selected} {deviceWord}";
        }
    }


    /// <summary>
    /// The button label follows the search state because the same FindDeviceCommand either starts
    /// or stops a search.
    /// </summary>
    public string SearchDeviceTitle => IsSearchingDevices ? Resources.StopDeviceSearching : Resources.FindDevicesButtonTitle;

    public static readonly DeviceInfoViewModel EmptyDevice = new DeviceInfoViewModel();

    public DeviceInfoViewModel SelectedDevice
    {
        get => _selectedDevice;
        set => SetProperty(ref _selectedDevice, value);
    }

    public ConnectionType ConnectionType
    {
        get => _connectionType;
        set
        {
            // SetProperty returns false when the value is unchanged, so the two mode flags are
            // only re-raised on a real change.
            if (SetProperty(ref _connectionType, value))
            {
                OnPropertyChanged(nameof(IsTcpMode));
                OnPropertyChanged(nameof(IsUsbMode));
            }
        }
    }

    public bool IsTcpMode
    {
        get => ConnectionType == ConnectionType.Tcp;
        set
        {
            // A false value is ignored, so clearing one radio-style flag never changes the mode;
            // only setting the other flag true switches it.
            if (value && ConnectionType != ConnectionType.Tcp)
                ConnectionType = ConnectionType.Tcp;
        }
    }

    public bool IsUsbMode
    {
        get => ConnectionType == ConnectionType.Usb;
        set
        {
            if (value && ConnectionType != ConnectionType.Usb)
                ConnectionType = ConnectionType.Usb;
        }
    }

    public bool IsSearchingDevices
    {
        get => _isSearchingDevices;
        set
        {
            // Four other properties depend on this flag, and each must be raised here or bound
            // controls keep stale text or visibility.
            if (SetProperty(ref _isSearchingDevices, value))
            {
                OnPropertyChanged(nameof(SearchDeviceTitle));
                OnPropertyChanged(nameof(IsBusy));
                OnPropertyChanged(nameof(StatusText));
                OnPropertyChanged(nameof(ShowDeviceList));
            }
        }
    }

    public bool IsBusy => IsSearchingDevices;

    /// <summary>
    /// This text is constant, but it is still raised when searching starts or stops so that
    /// bindings re-read it.
    /// </summary>
    public string StatusText => Resources.SearchingDevices;

    public bool IsSingleDeviceMode
    {
        get => _isSingleDeviceMode;
        set => SetProperty(ref _isSingleDeviceMode, value);
    }

    [RelayCommand]
    public void OnCommitIpAddress()
    {
        TryCatch(() =>
        {
            // The result is stored under the property name, and the error tooltips at the end look
            // errors up by that same name.
            var result = _validationService.ValidateIpAddress(IpAddressInput, InputFieldResources.IpAddressField);
            ProcessValidationResult(result, nameof(IpAddressInput));
        });
    }

    [RelayCommand]
    public void OnCommitIpAddressStart()
    {
        TryCatch(() =>
        {
            var result = _validationService.ValidateIpAddress(IpAddressStartInput, InputFieldResources.IpAddressField);
            ProcessValidationResult(result, nameof(IpAddressStartInput));
        });
    }

    [RelayCommand]
    public void OnCommitIpAddressEnd()
    {
        TryCatch(() =>
        {
            var result = _validationService.ValidateIpAddress(IpAddressEndInput, InputFieldResources.IpAddressField);
            ProcessValidationResult(result, nameof(IpAddressEndInput));
        });
    }

    public Action? NavigateToAssignIp { get; set; }

    [RelayCommand]
    private void OpenAssignIp()
    {
        // The navigation target is set from outside; while it is null the command does nothing.
        NavigateToAssignIp?.Invoke();
    }

    public ICommand FindDeviceCommand { get; }

    public ICommand AddDeviceCommand { get; }

    private void ExecuteFindOrCancel()
    {
        if (IsSearchingDevices)
        {
            // Only signals cancellation; the running FindDevicesAsync stops at its token, and its
            // finally block clears IsSearchingDevices.
            _findDeviceCts?.Cancel();
            return;
        }
        // The task is discarded on purpose; exceptions from the search are handled inside the base
        // TryCatchAsync wrapper.
        _ = TryCatchAsync(FindDevicesAsync);
    }

    private async Task FindDevicesAsync()
    {
        // Invalid settings return before the list is cleared, so earlier results stay on screen.
        if (!ValidateSearchSettings()) return;


        // The previous source is disposed before replacement; a cancel issued after this point
        // targets only the new search.
        _findDeviceCts?.Dispose();
        _findDeviceCts = new CancellationTokenSource();
        var token = _findDeviceCts.Token;

        CurrentFoundDevices.Clear();
        IsSearchingDevices = true;

        try
        {
            token.ThrowIfCancellationRequested();

            var strategy = BuildStrategy();

            await foreach (var discovered in strategy.SearchAsync(token))
            {
                // Devices are deduplicated by FactoryNumber. If the same unit answers twice (for
                // example, once per address in a range), only the first answer is kept.
                if (CurrentFoundDevices.All(d => d.FactoryNumber != discovered.Info.FactoryNumber))
                {
                    var vm = new DeviceInfoViewModel(discovered.Info);

                    // Template enrichment is optional; a null template leaves the view model with
                    // the discovered info only.
                    var templateDevice = _controller.GetDeviceTemplate(discovered.Info);
                    if (templateDevice is not null)
                    {
                        vm.EnrichWithTemplateDevice(templateDevice);
                    }

                    // The add is marshalled to the UI thread because the collection is bound and
                    // its CollectionChanged handlers raise property notifications.
                    await Dispatcher.UIThread.InvokeAsync(() => { CurrentFoundDevices.Add(vm); });
                }
            }

            // Reached only when enumeration finishes without cancellation; a cancel jumps to the
            // catch, so no "not found" error appears after the user stops a search.
            if (CurrentFoundDevices.Count == 0)
            {
                _notificationService.ShowError(NotificationResources.DeviceNotFound, NotificationResources.WhatIsWrongWithConnection);
            }
        }
        catch (OperationCanceledException)
        {
            // Normal flow
        }
        finally
        {
            // Runs on success, on cancellation and on exceptions, which then propagate to
            // TryCatchAsync, so the button always returns to its Find state.
            IsSearchingDevices = false;
        }
    }

    private IDeviceFindingStrategy BuildStrategy()
    {
        // TCP plus single mode searches one address and TCP otherwise searches the start–end
        // range; USB ignores IsSingleDeviceMode and the address fields.
        if (IsTcpMode)
        {
            if (IsSingleDeviceMode)
                return new TcpSingleDeviceFindingStrategy(_findDevicesService, _getDeviceConfigService, IpAddressInput);

            return new TcpRangeDeviceFindingStrategy(_findDevicesService, _getDeviceConfigService, IpAddressStartInput, IpAddressEndInput);
        }
        return new UsbDeviceFindingStrategy(_findDevicesService, _getDeviceConfigService);
    }

    private async Task AddDeviceAsync()
    {
        await TryCatchAsync(async () =>
        {
            // Only the DeviceInfo of each selected item is passed; the result reports the devices
            // that were already present, and each one gets its own error notification.
            var result = await _controller.AddOnlineDevices(SelectedDevices.Select(x => x.DeviceInfo));

            if (result.AlreadyExisted.Count > 0)
            {
                foreach (var device in result.AlreadyExisted)
                {
                    _notificationService.ShowError(NotificationResources.DeviceAlreadyAddedTitle,
                        string.Format(NotificationResources.DeviceAlreadyAdded, device.Name));
                }
            }
        });
    }

    private bool ValidateSearchSettings()
    {
        // USB searches need no input, so they always pass.
        if (!IsTcpMode)
            return true;

        if (IsSingleDeviceMode)
        {
            return ValidateIpField(IpAddressInput, nameof(IpAddressInput));
        }

        var startValid = ValidateIpField(IpAddressStartInput, nameof(IpAddressStartInput));
        var endValid = ValidateIpField(IpAddressEndInput, nameof(IpAddressEndInput));

        // The non-short-circuit & validates both fields even when the start fails. With both
        // invalid, each field gets its error state and a notification, two in all.
        return startValid & endValid;
    }

    private bool ValidateIpField(string? value, string propertyName)
    {
        // A null value is turned into an empty string so that it goes through the normal
        // validation failure path.
        var result = _validationService
            .ValidateIpAddress(value ?? string.Empty, InputFieldResources.IpAddressField);

        ProcessValidationResult(result, propertyName);

        // Besides marking the field, each failure shows a notification, so a range with two bad
        // addresses shows two.
        if (!result.IsSuccess)
        {
            _notificationService.ShowError(
                NotificationResources.CannotFindDevice,
                NotificationResources.InvalidIpAddressFormat);
            return false;
        }

        return true;
    }

    // Tooltips
    public object? IpAddressErrorTooltip => GetSimpleErrorTooltip(nameof(IpAddressInput));
    /// <summary>
    /// The start and end tooltips, like the single-address one above, read the errors that
    /// ProcessValidationResult stored under the matching input property name.
    /// </summary>
    public object? IpAddressStartErrorTooltip => GetSimpleErrorTooltip(nameof(IpAddressStartInput));
    public object? IpAddressEndErrorTooltip => GetSimpleErrorTooltip(nameof(IpAddressEndInput));
}
