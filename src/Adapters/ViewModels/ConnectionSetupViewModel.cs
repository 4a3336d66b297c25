/*
 * Links one configured device, identified by a component id, to a physical unit found by IP
 * address or over USB, and shows its connection status and details. The constructor loads the
 * stored connection settings, derives an initial state from the controller's device service, and
 * subscribes to controller status events. The events update ConnectionState on the UI thread.
 * ToggleConnection dispatches on ConnectionState to search, pick among several USB units, connect
 * or disconnect. A found unit must pass CheckFoundDeviceInfo before its info is written into the
 * aggregate, saved and connected. Every change of ConnectionState, ConnectionType, IsConnecting,
 * selection or IP text re-raises the derived display properties and the command's CanExecute.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ConfigurationEditor.Application.Controllers;
using ConfigurationEditor.Application.Domain;
using ConfigurationEditor.Application.Services.DeviceFinding;
using ConfigurationEditor.Application.Services;
using ConfigurationEditor.DeviceCommunication;
using ConfigurationEditor.Infrastructure.Details.Views.Icons;
using ConfigurationEditor.Infrastructure.Properties;
using ConfigurationEditor.Infrastructure.Services;
using EditorModule.MessageSystem;
using ConfigurationEditor.Application.Services.DeviceManaging;

namespace ConfigurationEditor.Infrastructure.Adapters.ViewModels
{
    internal partial class ConnectionSetupViewModel : ValidationViewModel
    {
        #region Fields

        private readonly IFindDevicesService _findDevicesService;
        private readonly IGetDeviceConfigService _getDeviceConfigService;
        private readonly DeviceController _controller;
        /// <summary>
        /// Key used for every controller lookup, connect, disconnect and save, and the filter for
        /// incoming status events.
        /// </summary>
        private readonly Guid _componentUId;
        /// <summary>
        /// Guards against overlapping searches; it is exposed through IsConnecting so that changes
        /// also refresh the button and CanExecute.
        /// </summary>
        private bool _isConnecting;
        private readonly INotificationService _notificationService;
        [ObservableProperty] private DeviceConnectionState _connectionState;
        /// <summary>
        /// Backing field for the hand-written SelectedUsbDevice property, which also refreshes
        /// CanEstablishConnection.
        /// </summary>
        private DeviceInfoViewModel? _selectedUsbDevice;
        [ObservableProperty] private bool _connectionInterfaceBlockVisible = true;

        /// <summary>
        /// Filled only during a USB search and cleared at the start of each search and on leaving
        /// MultipleFound.
        /// </summary>
        public ObservableCollection<DeviceInfoViewModel> CurrentFoundUsbDevices { get; } = new();
        [ObservableProperty] private string _connectedDeviceAddress = EmptyFallback;
        [ObservableProperty] private string _connectedDeviceModel = EmptyFallback;
        [ObservableProperty] private string _connectedDeviceFirmwareVersion = EmptyFallback;
        [ObservableProperty] private string _connectedDeviceAlgorithmVersion = EmptyFallback;
        [ObservableProperty] private bool _connectedDeviceInfoBlockVisible = true;
        [ObservableProperty] private bool _connectionParametersBlockVisible = true;
        [ObservableProperty] private string _ipAddressInput = string.Empty;
        [ObservableProperty] private Bitmap? _image;
        /// <summary>
        /// Backing field for the hand-written ConnectionType property; its setter raises several
        /// dependent notifications.
        /// </summary>
        private ConnectionType _connectionType;
        /// <summary>
        /// Placeholder shown for every empty device field; address, model and version all fall back
        /// to it.
        /// </summary>
        private static readonly string EmptyFallback = Resources.FallbackForEmptyValue;

        #endregion

        #region Constructor

        public ConnectionSetupViewModel(
            IFindDevicesService findDevicesService,
            IGetDeviceConfigService getDeviceConfigService,
            IDomainController controller,
            Guid componentUId,
            INotificationService notificationService,
            IValidationService validationService,
            IErrorChannel errorChannel)
            : base(validationService, errorChannel)
        {
            // The cast requires a DeviceController, so passing any other IDomainController
            // implementation throws InvalidCastException here.
            _controller = (DeviceController)controller;
            _findDevicesService = findDevicesService;
            _getDeviceConfigService = getDeviceConfigService;
            _componentUId = componentUId;
            _notificationService = notificationService;

            // Count is not observable on its own, so every add or clear re-raises
            // ShowUsbPortsTable.
            CurrentFoundUsbDevices.CollectionChanged += (_, _) => OnPropertyChanged(nameof(ShowUsbPortsTable));

            // Settings load first so that ConnectionType and IpAddressInput are in place before
            // the state is derived; if the state then comes out Connected, device info is shown
            // again with the address filled in.
            LoadConnectionSettings();
            InitializeConnectionState();
        }

        private void InitializeConnectionState()
        {
            // No state is derived when the controller has no service for this id; the handler
            // below is subscribed either way.
            var deviceService = _controller.GetDeviceService(_componentUId);
            if (deviceService != null)
            {
                // A device that is pinging and Ready counts as Connected, an Updating device
                // counts as Error, and anything else counts as Idle; for example, PingActive false
                // with Ready gives Idle.
                ConnectionState = deviceService.PingActive && deviceService.OnlineStatus == DeviceOnlineStatus.Ready ? DeviceConnectionState.Connected :
                    deviceService.OnlineStatus == DeviceOnlineStatus.Updating ? DeviceConnectionState.Error : DeviceConnectionState.Idle;
                if (ConnectionState == DeviceConnectionState.Connected) ShowDeviceInfo();
            }

            _controller.DeviceStatusChanged += OnDeviceStatusChanged;
        }

        /// <summary>
        /// Runs on whatever thread the controller raises the event on, so all property changes are
        /// posted to the UI thread.
        /// </summary>
        private void OnDeviceStatusChanged(Guid deviceId, DeviceEvent e, DeviceParameters? deviceData)
        {
            if (deviceId != _componentUId) return;

            // Events that carry no connection meaning, such as ReadConfiguration or DeviceReady,
            // keep the current state, so the assignment below leaves it unchanged.
            var state = e switch
            {
                DeviceEvent.StreamOpened => DeviceConnectionState.Connected,
                DeviceEvent.Disconnected => DeviceConnectionState.Idle,
                DeviceEvent.ErrorOccured => DeviceConnectionState.Error,
                DeviceEvent.Rebooting => DeviceConnectionState.Rebooting,
                _ => ConnectionState
            };

            Dispatcher.UIThread.Post(() =>
            {
                ConnectionState = state;

                // A configuration read or update reloads type, IP, image and info from the
                // aggregate; that reload already calls ShowDeviceInfo, so the method returns here.
                if (e == DeviceEvent.ReadConfiguration || e == DeviceEvent.Updated)
                {
                    LoadConnectionSettings();
                    return;
                }

                // Live parameters sent with DeviceReady or FilteringDone are preferred over the
                // stored aggregate; otherwise only Connected or Idle refresh the display from the
                // aggregate.
                if (deviceData != null && (e == DeviceEvent.DeviceReady || e == DeviceEvent.FilteringDone))
                    ShowDeviceInfoFromParameters(deviceData);
                else if (state == DeviceConnectionState.Connected || state == DeviceConnectionState.Idle)
                    ShowDeviceInfo();
            });
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Copies the stored connection settings and the template image into the view; it does
        /// nothing when the id no longer maps to a DeviceAggregate.
        /// </summary>
        private void LoadConnectionSettings()
        {
            if (_controller.Find(_componentUId) is not DeviceAggregate device)
                return;

            // Assigning through the property rather than the field raises the mode notifications;
            // Auto has no radio option, so it is shown as Tcp.
            ConnectionType = device.ConnectionType;
            if (ConnectionType == ConnectionType.Auto)
                ConnectionType = ConnectionType.Tcp;

            // The stored IP is copied only when the stored type is exactly Tcp, so a device stored
            // as Auto keeps the current input.
            if (device.ConnectionType == ConnectionType.Tcp && !string.IsNullOrEmpty(device.IpAddress))
                IpAddressInput = device.IpAddress;

            // The template is looked up by name, firmware and algorithm; when no template matches,
            // Image becomes null and IsImageVisible hides the picture.
            var template = _controller.GetDeviceTemplate(device.Name, device.FirmwareVersion, device.Algorithm);
            Image = template?.Image;
            OnPropertyChanged(nameof(IsImageVisible));

            ShowDeviceInfo(device);
        }

        /// <summary>
        /// Hook generated for the ConnectionState property; the status text, colours, button text
        /// and enabled flags are all computed from the state, so each must be re-raised.
        /// </summary>
        partial void OnConnectionStateChanged(DeviceConnectionState value)
        {
            OnPropertyChanged(nameof(ConnectionStatusText));
            OnPropertyChanged(nameof(ConnectionStatusForeground));
            OnPropertyChanged(nameof(ConnectionStatusTextForeground));
            OnPropertyChanged(nameof(ConnectionButtonText));
            OnPropertyChanged(nameof(IsIpAddressEnabled));
            OnPropertyChanged(nameof(IsConnectionTypeEnabled));
            ToggleConnectionCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Validates on every keystroke so that the error tooltip tracks the input;
        /// CanEstablishConnection itself checks only that the text is not blank.
        /// </summary>
        partial void OnIpAddressInputChanged(string value)
        {
            var result = _validationService.ValidateIpAddress(value, InputFieldResources.IpAddressField);
            ProcessValidationResult(result, nameof(IpAddressInput));
            OnPropertyChanged(nameof(CanEstablishConnection));
            ToggleConnectionCommand.NotifyCanExecuteChanged();
        }

        #endregion

        #region Command Implementation

        public DeviceInfoViewModel? SelectedUsbDevice
        {
            get => _selectedUsbDevice;
            set
            {
                // SetProperty returns false when the same item is selected again, so the
                // notifications fire only on a real change.
                if (SetProperty(ref _selectedUsbDevice, value))
                {
                    OnPropertyChanged(nameof(CanEstablishConnection));
                    ToggleConnectionCommand.NotifyCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// A single USB result connects directly, so the picker table appears only when two or more
        /// units answered.
        /// </summary>
        public bool ShowUsbPortsTable => IsUsbMode && CurrentFoundUsbDevices.Count > 1;

        #endregion

        #region ViewModelProperties

        /// <summary>
        /// Connected and Rebooting both offer disconnect; any state not listed throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public string ConnectionButtonText =>
            ConnectionState switch
            {
                DeviceConnectionState.Idle => Resources.ConnectionSetupTitle,
                DeviceConnectionState.SearchingForDevice => Resources.ConnectionSearchDeviceTitle,
                DeviceConnectionState.Connected => Resources.ConnectionDisconnectTitle,
                DeviceConnectionState.Rebooting => Resources.ConnectionDisconnectTitle,
                DeviceConnectionState.Error => Resources.ConnectionSetupTitle,
                DeviceConnectionState.MultipleFound => Resources.ConnectionSetupTitle,
                _ => throw new ArgumentOutOfRangeException()
            };

        /// <summary>
        /// The IP stays locked in MultipleFound, unlike the connection type, which can still be
        /// switched there to abandon the USB choice.
        /// </summary>
        public bool IsIpAddressEnabled =>
            ConnectionState == DeviceConnectionState.Idle ||
            ConnectionState == DeviceConnectionState.Error;

        public bool IsConnectionTypeEnabled =>
            ConnectionState == DeviceConnectionState.Idle ||
            ConnectionState == DeviceConnectionState.MultipleFound ||
            ConnectionState == DeviceConnectionState.Error;

        public string ConnectionStatusText =>
            ConnectionState switch
            {
                DeviceConnectionState.Connected => Resources.ConnectionStatusConnected,
                DeviceConnectionState.SearchingForDevice => Resources.ConnectionStatusConnecting,
                DeviceConnectionState.Error => Resources.ConnectionStatusError,
                DeviceConnectionState.Rebooting => Resources.ConnectionStatusRebooting,
                _ => EmptyFallback
            };

        public IBrush ConnectionStatusForeground =>
            ConnectionState switch
            {
                DeviceConnectionState.Connected => DeviceConnectionIcon.ConnectedBrush,
                DeviceConnectionState.SearchingForDevice => DeviceConnectionIcon.ConnectionInProgressBrush,
                DeviceConnectionState.Error => DeviceConnectionIcon.ErrorBrush,
                DeviceConnectionState.Rebooting => DeviceConnectionIcon.RebootingBrush,
                _ => DeviceConnectionIcon.DefaultBrush
            };

        /// <summary>
        /// Matches ConnectionStatusForeground except in Idle and MultipleFound, where the text is
        /// white instead of the default brush.
        /// </summary>
        public IBrush ConnectionStatusTextForeground =>
            ConnectionState switch
            {
                DeviceConnectionState.Connected => DeviceConnectionIcon.ConnectedBrush,
                DeviceConnectionState.SearchingForDevice => DeviceConnectionIcon.ConnectionInProgressBrush,
                DeviceConnectionState.Error => DeviceConnectionIcon.ErrorBrush,
                DeviceConnectionState.Rebooting => DeviceConnectionIcon.RebootingBrush,
                _ => Brushes.White
            };

        public bool IsImageVisible => Image != null;

        #endregion

        #region Commands Implementations

        [RelayCommand]
        private void ConnectedDeviceInfoTextPointerReleased() =>
            ConnectedDeviceInfoBlockVisible = !ConnectedDeviceInfoBlockVisible;

        [RelayCommand]
        private void ConnectionInterfaceTextPointerReleased() =>
            ConnectionInterfaceBlockVisible = !ConnectionInterfaceBlockVisible;

        public ConnectionType ConnectionType
        {
            get => _connectionType;
            // Switching to TCP while a USB choice is pending drops the list and selection and
            // returns to Idle, so the TCP path never sees stale USB results.
            set
            {
                if (SetProperty(ref _connectionType, value))
                {
                    if (IsTcpMode && ConnectionState == DeviceConnectionState.MultipleFound)
                    {
                        ConnectionState = DeviceConnectionState.Idle;
                        SelectedUsbDevice = null;
                        CurrentFoundUsbDevices.Clear();
                    }
                    OnPropertyChanged(nameof(IsTcpMode));
                    OnPropertyChanged(nameof(IsUsbMode));
                    OnPropertyChanged(nameof(ConnectionAddressColumnTitle));
                    OnPropertyChanged(nameof(CanEstablishConnection));
                    OnPropertyChanged(nameof(ShowUsbPortsTable));
                    OnPropertyChanged(nameof(ConnectionButtonText));
                    ToggleConnectionCommand.NotifyCanExecuteChanged();
                }
            }
        }

        public bool IsTcpMode
        {
            get => ConnectionType == ConnectionType.Tcp;
            // Bound to a radio button: a false value is ignored, so unchecking one option does not
            // change the type and only checking the other one does.
            set { if (value && ConnectionType != ConnectionType.Tcp) ConnectionType = ConnectionType.Tcp; }
        }

        public bool IsUsbMode
        {
            get => ConnectionType == ConnectionType.Usb;
            set { if (value && ConnectionType != ConnectionType.Usb) ConnectionType = ConnectionType.Usb; }
        }

        [RelayCommand]
        private void ConnectionParametersTextPointerReleased() =>
            ConnectionParametersBlockVisible = !ConnectionParametersBlockVisible;

        [RelayCommand]
        public void OnCommitIpAddress()
        {
            TryCatch(() =>
            {
                var result = _validationService.ValidateIpAddress(IpAddressInput, InputFieldResources.IpAddressField);
                ProcessValidationResult(result, nameof(IpAddressInput));
            });
        }

        /// <summary>
        /// The address column shows the IP in TCP mode and the port otherwise.
        /// </summary>
        public string ConnectionAddressColumnTitle => IsTcpMode ? Resources.IpAddressTitle : Resources.PortTitle;

        public bool IsConnecting
        {
            get => _isConnecting;
            set
            {
                if (SetProperty(ref _isConnecting, value))
                {
                    OnPropertyChanged(nameof(ConnectionButtonText));
                    OnPropertyChanged(nameof(CanEstablishConnection));
                    ToggleConnectionCommand.NotifyCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Example: in USB mode with MultipleFound and nothing selected, this returns false; in TCP
        /// mode any non-blank text enables the command, valid or not.
        /// </summary>
        public bool CanEstablishConnection
        {
            get
            {
                if (IsConnecting) return false;
                if (IsTcpMode) return !string.IsNullOrWhiteSpace(IpAddressInput);
                return ConnectionState != DeviceConnectionState.MultipleFound || SelectedUsbDevice != null;
            }
        }

        /// <summary>
        /// Disabled while CanEstablishConnection is false; each setter above calls
        /// NotifyCanExecuteChanged so the button follows it.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanEstablishConnection))]
        private async Task ToggleConnection()
        {
            if (ConnectionState == DeviceConnectionState.Idle)
            {
                await EstablishConnection();
            }
            else if (ConnectionState == DeviceConnectionState.Error)
            {
                // From Error the device is disconnected first, so the new search starts from Idle
                // with no stale connection.
                DisconnectDevice();
                await EstablishConnection();
            }
            else if (ConnectionState == DeviceConnectionState.MultipleFound)
            {
                EstablishSelectedUsbConnection();
            }
            else
            {
                // Connected, Rebooting and SearchingForDevice all end in a disconnect.
                DisconnectDevice();
            }
        }

        /// <summary>
        /// The controller is told to disconnect before the state drops to Idle, so the refreshed
        /// info shows the placeholder address.
        /// </summary>
        private void DisconnectDevice()
        {
            _controller.DisconnectFromDevice(_componentUId, true);
            ConnectionState = DeviceConnectionState.Idle;
            ShowDeviceInfo();
        }

        /// <summary>
        /// Searches with the strategy for the current mode, then either hands the result to
        /// EstablishConnection(DeviceInfo) or stops at MultipleFound for the user to choose.
        /// </summary>
        private async Task EstablishConnection()
        {
            // A second click while a search runs returns at once; IsConnecting also disables the
            // command.
            if (IsConnecting) return;
            IsConnecting = true;
            ConnectionState = DeviceConnectionState.SearchingForDevice;
            SelectedUsbDevice = null;
            CurrentFoundUsbDevices.Clear();
            try
            {
                // The TCP strategy targets the typed IP; the USB strategy takes no address and can
                // yield several units.
                IDeviceFindingStrategy strategy = IsTcpMode
                    ? new TcpSingleDeviceFindingStrategy(_findDevicesService, _getDeviceConfigService, IpAddressInput)
                    : new UsbDeviceFindingStrategy(_findDevicesService, _getDeviceConfigService);

                DeviceInfo? deviceInfo = null;

                await foreach (var discovered in strategy.SearchAsync(CancellationToken.None))
                {
                    deviceInfo = discovered.Info;
                    var device = _controller.Find(_componentUId) as DeviceAggregate;
                    // The found info takes the configured device's parameters before it is
                    // compared or stored.
                    if (device != null) deviceInfo.Parameters = device.Parameters;

                    // TCP stops at the first result; in USB mode deviceInfo ends up as the last
                    // unit found, which is the one connected when exactly one answers.
                    if (IsTcpMode) break;

                    var vm = new DeviceInfoViewModel(discovered.Info);
                    var template = _controller.GetDeviceTemplate(discovered.Info);
                    if (template != null) vm.EnrichWithTemplateDevice(template);

                    // The collection is bound to the view, so each add is marshalled to the UI
                    // thread, and the add completes before the next result is read.
                    await Dispatcher.UIThread.InvokeAsync(() => CurrentFoundUsbDevices.Add(vm));
                }

                // Example: two USB units answer, so the state becomes MultipleFound and nothing
                // connects; with zero units deviceInfo stays null and fails below as NotFound.
                if (IsUsbMode && CurrentFoundUsbDevices.Count > 1)
                {
                    ConnectionState = DeviceConnectionState.MultipleFound;
                    return;
                }

                EstablishConnection(deviceInfo);
            }
            catch (Exception ex)
            {
                // A search or read that throws ends the attempt, as one that finds nothing does.
                ConnectionState = DeviceConnectionState.Idle;
                await _errorChannel.Send(ex);
            }
            finally
            {
                // Runs on every exit, including the MultipleFound return and exceptions, so the
                // command is enabled again.
                IsConnecting = false;
            }
        }

        /// <summary>
        /// Continues a MultipleFound search with the unit the user picked; it returns without
        /// effect while a search runs or when nothing is selected.
        /// </summary>
        private void EstablishSelectedUsbConnection()
        {
            if (IsConnecting || SelectedUsbDevice == null) return;
            try
            {
                ConnectionState = DeviceConnectionState.SearchingForDevice;
                // The info is taken before the selection is cleared, because clearing sets
                // SelectedUsbDevice to null.
                var deviceInfo = SelectedUsbDevice.DeviceInfo;
                SelectedUsbDevice = null;
                CurrentFoundUsbDevices.Clear();
                EstablishConnection(deviceInfo);
            }
            finally
            {
                IsConnecting = false;
            }
        }

        /// <summary>
        /// Checks the found unit against the configured device and either connects it or returns to
        /// Idle with an error notification.
        /// </summary>
        private void EstablishConnection(DeviceInfo? deviceInfo)
        {
            ConnectionState = DeviceConnectionState.SearchingForDevice;
            if (_controller.Find(_componentUId) is not DeviceAggregate device)
            {
                ConnectionState = DeviceConnectionState.Idle;
                return;
            }

            var comparisonResult = CheckFoundDeviceInfo(deviceInfo);
            // Item1 is the status and Item2 the detail text shown in some errors, such as the
            // other device's name or the found model.
            switch (comparisonResult.Item1)
            {
                case FoundDeviceStatus.Ok:
                    // The found info is written into the aggregate and saved before connecting, so
                    // the controller connects with the found unit's data.
                    device.FillWithDeviceInfo(deviceInfo);
                    _controller.Save(_componentUId);
                    _controller.ConnectToDevice(_componentUId);
                    ShowDeviceInfo(device);
                    _notificationService.ShowSuccess(string.Format(NotificationResources.ConnectionEstablished, device.Name));
                    ConnectionState = DeviceConnectionState.Connected;
                    break;
                case FoundDeviceStatus.NotFound:
                    ConnectionState = DeviceConnectionState.Idle;
                    _notificationService.ShowError(string.Format(NotificationResources.ConnectionFailed, device.Name));
                    break;
                case FoundDeviceStatus.AlreadyAdded:
                    ConnectionState = DeviceConnectionState.Idle;
                    // Item2 here is the name of the other configured device that already has this
                    // factory number.
                    _notificationService.ShowError(string.Format(NotificationResources.ConnectionFailedAnotherDeviceDetails, comparisonResult.Item2));
                    break;
                case FoundDeviceStatus.AnotherName:
                case FoundDeviceStatus.AnotherNumber:
                case FoundDeviceStatus.AnotherVersion:
                    ConnectionState = DeviceConnectionState.Idle;
                    _notificationService.ShowError(string.Format(NotificationResources.ConnectionFailed, device.Name), NotificationResources.ConnectionFailedIncompatibleVersionDetails);
                    break;
                case FoundDeviceStatus.AnotherModel:
                    ConnectionState = DeviceConnectionState.Idle;
                    _notificationService.ShowError(
                        string.Format(NotificationResources.ConnectionFailed, device.Name),
                        string.Format(NotificationResources.ConnectionFailedIncompatibleModelDetails, comparisonResult.Item2));
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Returns the first mismatch in a fixed order; when both sides have a valid algorithm,
        /// group, name, number and version are compared in turn; otherwise factory name and
        /// firmware are compared. Example: same group but a different algorithm name gives
        /// AnotherName together with the found name.
        /// </summary>
        private Tuple<FoundDeviceStatus, string> CompareDeviceInfo(DeviceAggregate device, DeviceInfo deviceInfo)
        {
            if (deviceInfo.Algorithm.IsValid && device.Algorithm.IsValid)
            {
                if (string.CompareOrdinal(deviceInfo.Algorithm.Group, device.Algorithm.Group) != 0)
                    return new Tuple<FoundDeviceStatus, string>(FoundDeviceStatus.AnotherModel, deviceInfo.GetFactoryName());
                if (string.CompareOrdinal(deviceInfo.Algorithm.Name, device.Algorithm.Name) != 0)
                    return new Tuple<FoundDeviceStatus, string>(FoundDeviceStatus.AnotherName, deviceInfo.Algorithm.Name);
                if (string.CompareOrdinal(deviceInfo.Algorithm.Number, device.Algorithm.Number) != 0)
                    return new Tuple<FoundDeviceStatus, string>(FoundDeviceStatus.AnotherNumber, deviceInfo.Algorithm.Number);
                if (string.CompareOrdinal(deviceInfo.Algorithm.Version, device.Algorithm.Version) != 0)
                    return new Tuple<FoundDeviceStatus, string>(FoundDeviceStatus.AnotherVersion, deviceInfo.Algorithm.Version);
            }
            else
            {
                // This branch is used when either side's algorithm is invalid, so model and
                // firmware decide instead.
                if (string.CompareOrdinal(deviceInfo.GetFactoryName(), device.GetFactoryName()) != 0)
                    return new Tuple<FoundDeviceStatus, string>(FoundDeviceStatus.AnotherModel, deviceInfo.GetFactoryName());
                if (string.CompareOrdinal(deviceInfo.FirmwareVersion, device.FirmwareVersion) != 0)
                    return new Tuple<FoundDeviceStatus, string>(FoundDeviceStatus.AnotherVersion, deviceInfo.FirmwareVersion);
            }
            return new Tuple<FoundDeviceStatus, string>(FoundDeviceStatus.Ok, string.Empty);
        }

        /// <summary>
        /// Returns NotFound for a null search result or a missing aggregate; otherwise returns the
        /// comparison result, unless the factory number is already used.
        /// </summary>
        private Tuple<FoundDeviceStatus, string> CheckFoundDeviceInfo(DeviceInfo? deviceInfo)
        {
            if (deviceInfo == null)
                return new Tuple<FoundDeviceStatus, string>(FoundDeviceStatus.NotFound, string.Empty);

            if (_controller.Find(_componentUId) is not DeviceAggregate device)
                return new Tuple<FoundDeviceStatus, string>(FoundDeviceStatus.NotFound, string.Empty);

            // Looks for any configured device that already carries the found unit's factory
            // number.
            var deviceWithThisFactoryNumber = _controller.FindDevice(deviceInfo.FactoryNumber);
            if (deviceWithThisFactoryNumber != null)
            {
                var comparisonResult = CompareDeviceInfo(device, deviceInfo);
                // A match on every field is still rejected as AlreadyAdded when another device
                // holds the unit; any mismatch is reported as it stands.
                if (comparisonResult.Item1 == FoundDeviceStatus.Ok && deviceWithThisFactoryNumber != device)
                    return new Tuple<FoundDeviceStatus, string>(FoundDeviceStatus.AlreadyAdded, deviceWithThisFactoryNumber.Name);
                return comparisonResult;
            }

            return CompareDeviceInfo(device, deviceInfo);
        }

        /// <summary>
        /// The address is shown only outside Idle and MultipleFound, taken from the IP for TCP
        /// devices and from the serial port otherwise; model and versions are always refreshed.
        /// </summary>
        private void ShowDeviceInfo(DeviceAggregate? device)
        {
            if (device == null) return;
            if (ConnectionState == DeviceConnectionState.Idle || ConnectionState == DeviceConnectionState.MultipleFound)
                ConnectedDeviceAddress = EmptyFallback;
            else
                ConnectedDeviceAddress = device.ConnectionType == ConnectionType.Tcp
                    ? string.IsNullOrEmpty(device.IpAddress) ? EmptyFallback : device.IpAddress
                    : string.IsNullOrEmpty(device.SerialPort) ? EmptyFallback : device.SerialPort;
            ConnectedDeviceModel = string.IsNullOrEmpty(device.Name) ? EmptyFallback : device.Name;
            ConnectedDeviceFirmwareVersion = string.IsNullOrEmpty(device.FirmwareVersion) ? EmptyFallback : device.FirmwareVersion;
            ConnectedDeviceAlgorithmVersion = string.IsNullOrEmpty(device.Algorithm.Version) ? EmptyFallback : device.Algorithm.Version;
        }

        /// <summary>
        /// Fills only model and versions from the live parameters; the address shown stays as it
        /// was.
        /// </summary>
        private void ShowDeviceInfoFromParameters(DeviceParameters parameters)
        {
            ConnectedDeviceModel = string.IsNullOrEmpty(parameters.DeviceName) ? EmptyFallback : parameters.DeviceName;
            ConnectedDeviceFirmwareVersion = string.IsNullOrEmpty(parameters.FirmwareVersion) ? EmptyFallback : parameters.FirmwareVersion;
            ConnectedDeviceAlgorithmVersion = string.IsNullOrEmpty(parameters.Algorithm.Version) ? EmptyFallback : parameters.Algorithm.Version;
        }

        private void ShowDeviceInfo() =>
            ShowDeviceInfo(_controller.Find(_componentUId) as DeviceAggregate);

        /// <summary>
        /// Unsubscribing releases the controller's reference to this view model and stops posts to
        /// a closed view.
        /// </summary>
        public override void OnClosing()
        {
            base.OnClosing();
            _controller.DeviceStatusChanged -= OnDeviceStatusChanged;
        }

        #endregion

        /// <summary>
        /// The tooltip comes from the base validation errors stored under the IpAddressInput key.
        /// </summary>
        public object IpAddressErrorTooltip => GetSimpleErrorTooltip(nameof(IpAddressInput));

        /// <summary>
        /// Outcomes of CheckFoundDeviceInfo; each maps to a state and notification in
        /// EstablishConnection(DeviceInfo).
        /// </summary>
        private enum FoundDeviceStatus
        {
            Ok = 0,
            NotFound = 1,
            AlreadyAdded = 2,
            AnotherName = 3,
            AnotherNumber = 4,
            AnotherVersion = 5,
            AnotherModel = 6
        }
    }
}
