/*
 * Drives a device-connection screen. One find command either starts a search or cancels the one in
 * progress, and in TCP mode it checks the IP inputs first. Found devices stream from a USB,
 * single-IP or IP-range strategy into CurrentFoundDevices, skipping repeated factory numbers and
 * attaching template data from the controller. SelectedDevices feeds the add command, which hands
 * the devices to the controller and reports each one that already existed. A shared
 * CancellationTokenSource and the IsSearchingDevices flag tie the find and cancel paths together,
 * and collection-change handlers keep the title and visibility properties in step with both lists.
 */
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using ConfigurationEditor.Application.Controllers;
using ConfigurationEditor.Application.Services;
using ConfigurationEditor.Application.Services.DeviceFinding;
using ConfigurationEditor.DeviceCommunication;
using ConfigurationEditor.Infrastructure.Details.Helpers;
using ConfigurationEditor.Infrastructure.Properties;
using ConfigurationEditor.Infrastructure.Services;

using EditorModule.MessageSystem;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;

namespace ConfigurationEditor.Infrastructure.Adapters.ViewModels
{
    /// <summary>
    /// View‑model for the “Connect” page.  Handles IP‑search, manual IP entry,
    /// device selection and navigation.
    /// </summary>
    internal partial class DeviceConnectionViewModel : ValidationViewModel
    {
        /// <summary>
        /// A single instance built with the parameterless constructor, so every reader of this
        /// field gets the same object.
        /// </summary>
        public static readonly DeviceInfoViewModel EmptyDevice = new();

        private readonly DeviceController _controller;
        private readonly IFindDevicesService _findDevicesService;
        private readonly IGetDeviceConfigService _getDeviceConfigService;
        private readonly INotificationService _notificationService;

        private ConnectionType _connectionType;
        /// <summary>
        /// Set to null! in the constructor and at each new search, so it holds null whenever no
        /// device is selected despite its non-nullable type.
        /// </summary>
        private DeviceInfoViewModel _selectedDevice;
        private bool _isSearchingDevices;
        private bool _isSingleDeviceMode = true;
        /// <summary>
        /// Holds the source for the current search. Each new search disposes and replaces it, and
        /// the find command cancels it when run while a search is in progress.
        /// </summary>
        private CancellationTokenSource? _findDeviceCts;

        // visibility & navigation
        [ObservableProperty] private bool _connectionInterfaceBlockVisible = true;
        [ObservableProperty] private bool _deviceListBlockVisible = true;

        /// <summary>
        /// Each release flips the section's visibility; it starts as true, so the first release
        /// hides it.
        /// </summary>
        [RelayCommand]
        private void ConnectionInterfaceTextPointerReleased()
        {
            ConnectionInterfaceBlockVisible = !ConnectionInterfaceBlockVisible;
        }
        [RelayCommand]
        private void DeviceListTextPointerReleased()
        {
            DeviceListBlockVisible = !DeviceListBlockVisible;
        }

        public ObservableCollection<DeviceInfoViewModel> CurrentFoundDevices { get; } = new();
        /// <summary>
        /// This class only clears it at a new search. Its count drives SelectedDevicesTitleCount
        /// and the add command's can-execute check.
        /// </summary>
        public ObservableCollection<DeviceInfoViewModel> SelectedDevices { get; } = new();

        [ObservableProperty] private string _ipAddressInput = string.Empty;
        /// <summary>
        /// The start and end of the range are used when TCP mode is on and IsSingleDeviceMode is
        /// false; in single mode IpAddressInput is used instead.
        /// </summary>
        [ObservableProperty] private string _ipAddressStartInput = string.Empty;
        [ObservableProperty] private string _ipAddressEndInput = string.Empty;

        /// <summary>
        /// The controller argument must be a DeviceController, because the cast below throws
        /// InvalidCastException for any other IDomainController.
        /// </summary>
        public DeviceConnectionViewModel(
            IFindDevicesService findDevicesService,
            IGetDeviceConfigService getDeviceConfigService,
            IDomainController controller,
            IValidationService validationService,
            INotificationService notificationService,
            IErrorChannel errorChannel) : base(validationService, errorChannel)
        {
            _findDevicesService = findDevicesService;
            _getDeviceConfigService = getDeviceConfigService;
            _notificationService = notificationService;
            _controller = (DeviceController)controller;

            // commands
            FindDeviceCommand = new RelayCommand(ExecuteFindOrCancel);

            // The command can run only while at least one device is selected.
            AddDeviceCommand = new AsyncRelayCommand(
                AddDeviceAsync,
                () => SelectedDevices.Count != 0);

            SelectedDevice = null!;

            // keep title props updated
            SelectedDevices.CollectionChanged +=
                (_, _) => OnPropertyChanged(nameof(SelectedDevicesTitleCount));
            // Any add, remove or clear on the found list changes three computed properties, so all
            // three are raised together.
            CurrentFoundDevices.CollectionChanged += (_, _) =>
            {
                OnPropertyChanged(nameof(DeviceListTitle));
                OnPropertyChanged(nameof(AnyDevicesFound));
                OnPropertyChanged(nameof(ShowDeviceList));
            };
        }

        private bool AnyDevicesFound
            => CurrentFoundDevices.Any();
        /// <summary>
        /// The list panel shows during a search even before the first device arrives, and stays
        /// after the search once at least one device was found.
        /// </summary>
        public bool ShowDeviceList
            => AnyDevicesFound || IsSearchingDevices;
        /// <summary>
        /// The title joins the Found label with the found count, passing three word forms to
        /// PluralHelper.FormatPlural.
        /// </summary>
        public string DeviceListTitle =>
            Resources.Found +
            " " +
            PluralHelper.FormatPlural(CurrentFoundDevices.Count,
                                      Resources.Device_Singular,
                                      Resources.Device_Genitive_Singular,
                                      Resources.Device_Genitive_Plural);

        /// <summary>
        /// With nothing selected it uses a separate none-selected text instead of formatting a
        /// count of zero.
        /// </summary>
        public string SelectedDevicesTitleCount
            => SelectedDevices.Any()
            ? Resources.Selected + " " +
              PluralHelper.FormatPlural(SelectedDevices.Count,
                                        Resources.Device_Singular,
                                        Resources.Device_Genitive_Singular,
                                        Resources.Device_Genitive_Plural)
            : Resources.SelectedNoneDevices;

        /// <summary>
        /// During a search the button shows a stop label, because the same command then cancels.
        /// </summary>
        public string SearchDeviceTitle =>
            IsSearchingDevices
                ? Resources.StopDeviceSearching
                : Resources.FindDevicesButtonTitle;

        public DeviceInfoViewModel SelectedDevice
        {
            get => _selectedDevice;
            set => SetProperty(ref _selectedDevice, value);
        }


        /// <summary>
        /// Chosen transport – USB / TCP etc.
        /// </summary>
        public ConnectionType ConnectionType
        {
            get => _connectionType;
            set
            {
                // The dependent mode flags are raised only when the value actually changes.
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
            // Assigning false is ignored and only true switches the mode. A binding that writes
            // false when the other mode is chosen therefore leaves the mode as that other choice
            // set it.
            set { if (value && ConnectionType != ConnectionType.Tcp) ConnectionType = ConnectionType.Tcp; }
        }

        public bool IsUsbMode
        {
            get => ConnectionType == ConnectionType.Usb;
            set { if (value && ConnectionType != ConnectionType.Usb) ConnectionType = ConnectionType.Usb; }
        }

        /// <summary>
        /// “searching for devices…” spinner.
        /// </summary>
        public bool IsSearchingDevices
        {
            get => _isSearchingDevices;
            set
            {
                // A change affects the button title, busy flag, status text and list visibility
                // together, so all four are raised here.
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
        /// The value does not depend on state; only its raise at each search start and end ties it
        /// to the search.
        /// </summary>
        public string StatusText => Resources.SearchingDevices;

        public bool IsSingleDeviceMode
        {
            get => _isSingleDeviceMode;
            set => SetProperty(ref _isSingleDeviceMode, value);
        }

        [RelayCommand]
        public void OnCommitIpAddress()
        => TryCatch(() =>
            {
                // The input is validated on commit and the result stored under the property name,
                // which IpAddressErrorTooltip reads back by the same name.
                var res = _validationService.ValidateIpAddress(
                IpAddressInput,
                InputFieldResources.IpAddressField);

                ProcessValidationResult(res, nameof(IpAddressInput));
            });

        [RelayCommand]
        public void OnCommitIpAddressStart()
        => TryCatch(() =>
            {
                var res = _validationService.ValidateIpAddress(
                IpAddressStartInput, InputFieldResources.IpAddressField);

                ProcessValidationResult(res, nameof(IpAddressStartInput));
            });

        [RelayCommand]
        public void OnCommitIpAddressEnd()
        => TryCatch(() =>
            {
                var res = _validationService.ValidateIpAddress(
                IpAddressEndInput,
                InputFieldResources.IpAddressField);

                ProcessValidationResult(res, nameof(IpAddressEndInput));
            });

        public Action? NavigateToAssignIp { get; set; }

        /// <summary>
        /// Nothing happens when no handler is assigned.
        /// </summary>
        [RelayCommand]
        private void OpenAssignIp() => NavigateToAssignIp?.Invoke();

        public ICommand FindDeviceCommand { get; }
        public ICommand AddDeviceCommand { get; }

        /// <summary>
        /// One command serves both actions. While searching it only signals cancellation, and the
        /// running FindDevicesAsync ends through its catch and finally. Otherwise it starts a
        /// search without awaiting it.
        /// </summary>
        private void ExecuteFindOrCancel()
        {
            if (IsSearchingDevices)
            {

                _findDeviceCts?.Cancel();
                return;
            }

            _ = TryCatchAsync(FindDevicesAsync);
        }

        // this method is executed with setting property IsSearchingDevices to false.
        private async Task FindDevicesAsync()
        {
            // Invalid input returns here before any state changes, so the previous results and
            // selection stay as they were.
            if (!ValidateSearchSettings())
                return;

            // The previous source is disposed before it is replaced, so a later cancel reaches
            // this search's token.
            _findDeviceCts?.Dispose();
            _findDeviceCts = new CancellationTokenSource();
            var token = _findDeviceCts.Token;

            // Old results and the selection are cleared before the flag turns true, so the panel
            // never shows stale entries during the new search.
            CurrentFoundDevices.Clear();
            SelectedDevices.Clear();
            SelectedDevice = null!;
            IsSearchingDevices = true;

            // choose the strategy based on the UI selection
            try
            {
                token.ThrowIfCancellationRequested();
                IDeviceFindingStrategy strategy = BuildStrategy();

                // The strategy yields devices one by one, so the list fills while the search is
                // still running.
                await foreach (var discovered in strategy.SearchAsync(token))
                {
                    // build the view model and enrich it
                    if (CurrentFoundDevices.All(
                        d => d.FactoryNumber != discovered.Info.FactoryNumber)
                        )
                    {
                        // Only a factory number not yet in the list gets here. For yielded numbers
                        // A, B, A, the list ends as A, B.
                        var vm = new DeviceInfoViewModel(discovered.Info);

                        // Template data is optional; a null template leaves the view model with
                        // only the discovered info.
                        var templateDevice = _controller.GetDeviceTemplate(discovered.Info);
                        if (templateDevice is not null)
                            vm.EnrichWithTemplateDevice(templateDevice);

                        // Awaiting the add before taking the next item means the duplicate check
                        // on the next item already sees this one.
                        await Dispatcher.UIThread.InvokeAsync(
                            () => CurrentFoundDevices.Add(vm)
                        );
                    }

                }
                // This is reached only when the stream finishes without cancellation, so a stopped
                // search never shows the not-found message.
                if (CurrentFoundDevices.Count == 0)
                {
                    _notificationService.ShowError(
                        NotificationResources.DeviceNotFound,
                        NotificationResources.WhatIsWrongWithConnection
                        );
                }
            }
            catch (OperationCanceledException)
            {

            }
            finally
            {
                // This runs after success, cancellation or any other exception, so the button
                // always returns to its find state.
                IsSearchingDevices = false;
            }
        }
        private IDeviceFindingStrategy BuildStrategy()
        {
            // The mode flags are read once when the search starts, and the strategy gets the IP
            // text as it stands at that moment.
            bool isTcp = IsTcpMode;
            bool single = IsSingleDeviceMode;

            // TCP with single mode uses IpAddressInput, TCP without it uses the start and end
            // inputs, and any other connection type falls to the USB strategy.
            return isTcp
                ? (single
                    ? new TcpSingleDeviceFindingStrategy(
                           _findDevicesService, _getDeviceConfigService,
                           IpAddressInput)
                    : new TcpRangeDeviceFindingStrategy(
                           _findDevicesService, _getDeviceConfigService,
                           IpAddressStartInput, IpAddressEndInput))
                : new UsbDeviceFindingStrategy(
                        _findDevicesService, _getDeviceConfigService);
        }

        private async Task AddDeviceAsync()
        {
            await TryCatchAsync(async () =>
            {
                // A lazy projection of the selected view models to their DeviceInfo, enumerated
                // when the controller consumes it.
                var selected = SelectedDevices
                               .Select(x => x.DeviceInfo);

                AddDevicesResult result = await _controller.AddOnlineDevices(selected);

                // Each device the controller reports as already present gets its own notification
                // with its name inserted into the message.
                if (result.AlreadyExisted.Count > 0)
                {
                    foreach (var device in result.AlreadyExisted)
                    {
                        _notificationService.ShowError(
                            NotificationResources.DeviceAlreadyAddedTitle,
                            string.Format(
                            NotificationResources.DeviceAlreadyAdded, device.Name
                            )
                        );
                    }
                }
            });
        }

        private bool ValidateSearchSettings()
        {
            var success = true;

            // USB mode needs no input, so the method returns true.
            if (IsTcpMode)
            {
                if (IsSingleDeviceMode)               // single IP
                {
                    // Single mode reports a failure through ValidateIpField's own notification.
                    return ValidateIpField(IpAddressInput, nameof(IpAddressInput));
                }
                else                                   // IP range
                {
                    // Both range fields are validated with notifications off, so each records its
                    // own error state but the pair shows at most one notification.
                    var startOk = ValidateIpField(IpAddressStartInput,
                                                  nameof(IpAddressStartInput), showNotification: false);
                    var endOk = ValidateIpField(IpAddressEndInput,
                                                  nameof(IpAddressEndInput), showNotification: false);
                    success = startOk && endOk;
                    if (!success)
                    {
                        _notificationService.ShowError(
                            NotificationResources.CannotFindDevice,
                            NotificationResources.InvalidIpAddressFormat);
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Null input is validated as empty text, and the result is recorded under propertyName
        /// whether it passed or failed.
        /// </summary>
        private bool ValidateIpField(string value,
                                     string propertyName,
                                     bool showNotification = true)
        {
            var res = _validationService.ValidateIpAddress(
                          value ?? string.Empty,
                          InputFieldResources.IpAddressField);

            ProcessValidationResult(res, propertyName);

            // The non-short-circuit & evaluates both operands. With showNotification false the
            // caller reports the failure instead.
            if (!res.IsSuccess & showNotification)
            {

                _notificationService.ShowError(
                    NotificationResources.CannotFindDevice,
                    NotificationResources.InvalidIpAddressFormat);
            }

            return res.IsSuccess;
        }
        /// <summary>
        /// Each tooltip reads the error stored under the same property name that the commit
        /// handlers and search validation use.
        /// </summary>
        public object IpAddressErrorTooltip => GetSimpleErrorTooltip(nameof(IpAddressInput));
        public object IpAddressStartErrorTooltip => GetSimpleErrorTooltip(nameof(IpAddressStartInput));
        public object IpAddressEndErrorTooltip => GetSimpleErrorTooltip(nameof(IpAddressEndInput));
    }
}
