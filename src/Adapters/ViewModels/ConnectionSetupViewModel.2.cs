/*
 * Drives the connection panel for one device in the editor. It mirrors that device's connection
 * state into status text, brushes, the button caption and the enabled flags, and lets the user
 * connect or disconnect over TCP or USB. The constructor loads the saved settings from the device
 * aggregate, derives the starting state from the controller's device service and subscribes to
 * DeviceStatusChanged; OnClosing removes that subscription. Connecting searches with a finding
 * strategy and takes the first candidate it finds. It then compares that candidate against the
 * project device, and on a match fills, saves and connects the aggregate. Otherwise it returns to
 * Disconnected and shows a notification, or sends the exception to the error channel.
 */
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ConfigurationEditor.Application.Controllers;
using ConfigurationEditor.Application.Domain;
using ConfigurationEditor.Application.Helpers;
using ConfigurationEditor.Application.Params;
using ConfigurationEditor.Application.Services;
using ConfigurationEditor.Application.Services.DeviceFinding;
using ConfigurationEditor.Application.Services.DeviceManaging;
using ConfigurationEditor.DeviceCommunication;
using ConfigurationEditor.Messages.Messages;
using ConfigurationEditor.Infrastructure.Details.Views.Icons;
using ConfigurationEditor.Infrastructure.Properties;
using ConfigurationEditor.Infrastructure.Services;
using MessageBus.Core;
using EditorModule.MessageSystem;
using System.Threading;

using R = ConfigurationEditor.Infrastructure.Properties.Resources;
using IR = ConfigurationEditor.Infrastructure.Properties.InputFieldResources;
using NR = ConfigurationEditor.Infrastructure.Properties.NotificationResources;

namespace ConfigurationEditor.Infrastructure.Adapters.ViewModels
{
    internal partial class ConnectionSetupViewModel : ValidationViewModel
    {
        /// <summary>
        /// Shown in any device info field that has no value, used as the starting value of those
        /// fields, and shown as the status text for Disconnected.
        /// </summary>
        private static readonly string EmptyFallback = R.FallbackForEmptyValue;

        private readonly IFindDevicesService _findDevicesService;
        private readonly IGetDeviceConfigService _getDeviceConfigService;
        private readonly DeviceController _controller;
        /// <summary>
        /// Identifies the device this panel is bound to; it is used both to query the controller
        /// and to drop DeviceStatusChanged events raised for other devices.
        /// </summary>
        private readonly Guid _componentUId;
        /// <summary>
        /// Backing field for IsConnecting; it also lets EstablishConnection reject a second call
        /// while one is still running.
        /// </summary>
        private bool _isConnecting;

        /// <summary>
        /// Setting the generated ConnectionState property raises change notifications for every
        /// status-derived display property and re-evaluates ToggleConnectionCommand, so those
        /// computed getters need no notifications of their own.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ConnectionStatusText))]
        [NotifyPropertyChangedFor(nameof(ConnectionStatusForeground))]
        [NotifyPropertyChangedFor(nameof(ConnectionStatusTextForeground))]
        [NotifyPropertyChangedFor(nameof(ConnectionButtonText))]
        [NotifyPropertyChangedFor(nameof(IsIpAddressEnabled))]
        [NotifyPropertyChangedFor(nameof(IsConnectionTypeEnabled))]
        [NotifyCanExecuteChangedFor(nameof(ToggleConnectionCommand))]
        private DeviceConnectionState _connectionState;

        private readonly INotificationService _notificationService;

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
            // The cast requires the concrete DeviceController, because GetDeviceService,
            // DeviceStatusChanged, FindDevice and the connect calls used below are reached through
            // it.
            _controller = (DeviceController)controller;
            _findDevicesService = findDevicesService;
            _getDeviceConfigService = getDeviceConfigService;
            _componentUId = componentUId;

            _notificationService = notificationService;

            // Settings are loaded before the state is derived, so ConnectionType, IpAddressInput,
            // the image and the info fields are already filled when InitializeConnectionState
            // runs.
            LoadConnectionSettings();

            InitializeConnectionState();
        }

        /// <summary>
        /// The device counts as Connected only when pinging is active and the online status is
        /// Connected. For example, an online status of Connected with pinging off yields
        /// Disconnected, and an Error status yields Error whatever the ping flag is. Without a
        /// device service the state keeps its default value.
        /// </summary>
        private void InitializeConnectionState()
        {
            var deviceService = _controller.GetDeviceService(_componentUId);
            if (deviceService != null)
            {
                ConnectionState = (deviceService.PingActive &&
                                   deviceService.OnlineStatus == DeviceOnlineStatus.Connected)
                    ? DeviceConnectionState.Connected
                    : deviceService.OnlineStatus == DeviceOnlineStatus.Error
                        ? DeviceConnectionState.Error
                        : DeviceConnectionState.Disconnected;

                if (ConnectionState == DeviceConnectionState.Connected)
                {
                    LoadConnectedDeviceInfo();
                }
            }

            // The subscription is made even when no device service exists, so later events still
            // update this panel; OnClosing removes it again.
            _controller.DeviceStatusChanged += OnDeviceStatusChanged;
        }

        private void OnDeviceStatusChanged(Guid deviceId, DeviceEvent e, DeviceParameters? deviceData)
        {
            // The controller raises this event for every device, so events for other ids are
            // ignored.
            if (deviceId != _componentUId)
            {
                return;
            }

            // Events that map to no connection state, such as Updated, ConnectionDecided,
            // ConnectionInit or FirmwareInit, keep the current state.
            var newState = e switch
            {
                DeviceEvent.Connected => DeviceConnectionState.Connected,
                DeviceEvent.Disconnected => DeviceConnectionState.Disconnected,
                DeviceEvent.Error => DeviceConnectionState.Error,
                DeviceEvent.Rebooting => DeviceConnectionState.Rebooting,
                _ => ConnectionState,
            };

            // newState is computed before posting, and the state change together with the info
            // refresh runs on the UI thread through the dispatcher.
            Avalonia.Threading.Dispatcher.UIThread.Post(() =>
            {
                ConnectionState = newState;

                // For these two events a full settings reload replaces the per-state info handling
                // below.
                var shouldReloadSettings =
                    e == DeviceEvent.Updated ||   // project save — synced state visible in GUI
                    e == DeviceEvent.ConnectionDecided;   // connection decision taken — notifies other VMs

                if (shouldReloadSettings)
                {
                    LoadConnectionSettings();
                    return;
                }

                // Error and Rebooting leave the displayed device info as it is.
                switch (newState)
                {
                    case DeviceConnectionState.Disconnected:
                        ClearDeviceInfo();
                        break;
                    case DeviceConnectionState.Connected:
                        LoadConnectedDeviceInfo();
                        break;
                }
            });

            // Factory data is only useful (and device is only queried for it)
            // when device doesn't exist yet — shown after BeginConnecting.
            if (deviceData != null
                && (e == DeviceEvent.ConnectionInit || e == DeviceEvent.FirmwareInit))
            {
                // Queued after the state update posted above. It therefore replaces the model,
                // firmware and algorithm fields that update may have shown, and it leaves the
                // address field untouched.
                Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                    ShowDeviceInfoFromParameters(deviceData));
            }
        }

        /// <summary>
        /// Populates the connection settings from the current device configuration.
        /// </summary>
        private void LoadConnectionSettings()
        {
            // If no aggregate exists for this id, every setting and info field keeps its current
            // value.
            var device = _controller.Find(_componentUId) as DeviceAggregate;
            if (device == null)
                return;

            ConnectionType = device.ConnectionType;
            // Auto is shown as TCP, so the TCP mode is selected in the UI.
            if (ConnectionType == ConnectionType.Auto)
                ConnectionType = ConnectionType.TCP;
            // This checks the aggregate's own type, not the mapped one. A device stored as Auto
            // therefore does not load its IP address, even though the panel shows TCP mode.
            if (device.ConnectionType == ConnectionType.TCP && !string.IsNullOrEmpty(device.IpAddress))
                IpAddressInput = device.IpAddress;
            // The template is looked up by name, firmware and algorithm. With no template, Image
            // becomes null and IsImageVisible turns false; that computed property is raised by
            // hand because the generated Image setter only notifies Image.
            Image = _controller.GetDeviceTemplate(device.Name, device.FirmwareVersion, device.Algorithm)?.Image;
            OnPropertyChanged(nameof(IsImageVisible));

            // Initialize ShowDeviceInfoFromAggregate
            ShowDeviceInfoFromAggregate(device);
        }

        /// <summary>
        /// The button offers disconnect while a connection is active, in progress or rebooting. It
        /// offers setup for Disconnected and Error, which matches ToggleConnection reconnecting
        /// from Error.
        /// </summary>
        public string ConnectionButtonText
        {
            get
            {
                return ConnectionState is DeviceConnectionState.Connected or DeviceConnectionState.Connecting or DeviceConnectionState.Rebooting
                    ? R.ConnectionDisconnectTitle
                    : R.ConnectionSetupTitle;
            }
        }

        /// <summary>
        /// The address and type inputs can be edited only while no connection is active or in
        /// progress.
        /// </summary>
        public bool IsIpAddressEnabled
            => ConnectionState is DeviceConnectionState.Disconnected or DeviceConnectionState.Error;

        public bool IsConnectionTypeEnabled
            => ConnectionState is DeviceConnectionState.Disconnected or DeviceConnectionState.Error;

        /// <summary>
        /// Disconnected, like any unlisted state, shows the fallback text.
        /// </summary>
        public string ConnectionStatusText
        {
            get
            {
                return ConnectionState switch
                {
                    DeviceConnectionState.Connected => R.ConnectionStatusConnected,
                    DeviceConnectionState.Connecting => R.ConnectionStatusConnecting,
                    DeviceConnectionState.Error => R.ConnectionStatusError,
                    DeviceConnectionState.Rebooting => R.ConnectionStatusRebooting,
                    _ => EmptyFallback
                };
            }
        }

        public IBrush ConnectionStatusForeground
        {
            get
            {
                return ConnectionState switch
                {
                    DeviceConnectionState.Connected => DeviceConnectionIcon.ConnectedBrush,
                    DeviceConnectionState.Connecting => DeviceConnectionIcon.ConnectionInProgressBrush,
                    DeviceConnectionState.Error => DeviceConnectionIcon.ErrorBrush,
                    DeviceConnectionState.Rebooting => DeviceConnectionIcon.RebootingBrush,
                    _ => DeviceConnectionIcon.DefaultBrush
                };
            }
        }

        /// <summary>
        /// This matches ConnectionStatusForeground except in the default case, where the text is
        /// white rather than the default icon brush.
        /// </summary>
        public IBrush ConnectionStatusTextForeground
        {
            get
            {
                return ConnectionState switch
                {
                    DeviceConnectionState.Connected => DeviceConnectionIcon.ConnectedBrush,
                    DeviceConnectionState.Connecting => DeviceConnectionIcon.ConnectionInProgressBrush,
                    DeviceConnectionState.Error => DeviceConnectionIcon.ErrorBrush,
                    DeviceConnectionState.Rebooting => DeviceConnectionIcon.RebootingBrush,
                    _ => Brushes.White
                };
            }
        }

        /// <summary>
        /// Each block-visibility flag starts expanded and is flipped by its matching
        /// pointer-release command.
        /// </summary>
        [ObservableProperty]
        private bool _connectionInterfaceBlockVisible = true;

        public bool IsImageVisible => Image != null;

        [RelayCommand]
        private void ConnectedDeviceInfoTextPointerReleased()
        {
            ConnectedDeviceInfoBlockVisible = !ConnectedDeviceInfoBlockVisible;
        }

        [RelayCommand]
        private void ConnectionInterfaceTextPointerReleased()
        {
            ConnectionInterfaceBlockVisible = !ConnectionInterfaceBlockVisible;
        }

        [ObservableProperty]
        private string _connectedDeviceIpAddress = EmptyFallback;

        [ObservableProperty]
        private string _connectedDeviceModel = EmptyFallback;

        [ObservableProperty]
        private string _connectedDeviceFirmwareVersion = EmptyFallback;

        [ObservableProperty]
        private string _connectedDeviceAlgorithmVersion = EmptyFallback;

        [ObservableProperty]
        private bool _connectedDeviceInfoBlockVisible = true;

        [ObservableProperty]
        private bool _connectionParametersBlockVisible = true;

        [ObservableProperty]
        private Bitmap _image;

        /// <summary>
        /// The property is written by hand because a change must notify the mode flags, the address
        /// title and both Can properties, and must re-evaluate both commands.
        /// </summary>
        private ConnectionType _connectionType;
        public ConnectionType ConnectionType
        {
            get => _connectionType;
            set
            {
                if (SetProperty(ref _connectionType, value))
                {
                    OnPropertyChanged(nameof(IsTcpMode));
                    OnPropertyChanged(nameof(IsUsbMode));
                    OnPropertyChanged(nameof(ConnectionAddressColumnTitle));
                    OnPropertyChanged(nameof(CanEstablishConnection));
                    OnPropertyChanged(nameof(CanToggleConnection));
                    EstablishConnectionCommand.NotifyCanExecuteChanged();
                    ToggleConnectionCommand.NotifyCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// IsTcpMode and IsUsbMode behave like radio-button bindings. Setting one to true switches
        /// the type, while setting it to false is ignored, so unchecking one button never changes
        /// the type.
        /// </summary>
        public bool IsTcpMode
        {
            get => ConnectionType == ConnectionType.TCP;
            set
            {
                if (value && ConnectionType != ConnectionType.TCP)
                    ConnectionType = ConnectionType.TCP;
            }
        }

        public bool IsUsbMode
        {
            get => ConnectionType == ConnectionType.USB;
            set
            {
                if (value && ConnectionType != ConnectionType.USB)
                    ConnectionType = ConnectionType.USB;
            }
        }

        /// <summary>
        /// Editing the address re-evaluates both commands, because a blank address blocks
        /// connecting in TCP mode.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanEstablishConnection))]
        [NotifyPropertyChangedFor(nameof(CanToggleConnection))]
        [NotifyCanExecuteChangedFor(nameof(EstablishConnectionCommand))]
        [NotifyCanExecuteChangedFor(nameof(ToggleConnectionCommand))]
        private string _ipAddressInput = string.Empty;

        [RelayCommand]
        private void ConnectionParametersTextPointerReleased()
        {
            ConnectionParametersBlockVisible = !ConnectionParametersBlockVisible;
        }

        /// <summary>
        /// Validates the IP address on commit.
        /// </summary>
        [RelayCommand]
        public void OnCommitIpAddress()
        {
            // The validation result is stored under the IpAddressInput key, which is the key
            // IpAddressErrorTooltip reads back.
            TryCatch(() =>
            {
                ParameterValidationResult err = _validationService.ValidateIpAddress(IpAddressInput, IR.IpAddressField);
                ProcessValidationResult(err, nameof(IpAddressInput));
            });
        }

        /// <summary>
        /// Gets the column title for the connection address field based on the mode.
        /// </summary>
        public string ConnectionAddressColumnTitle
        {
            get
            {
                // In USB mode the same column shows a port, so it gets the port title.
                return IsTcpMode ? R.IpAddressTitle : R.PortTitle;
            }
        }

        /// <summary>
        /// Flag that shows the state of the connecting process.
        /// </summary>
        public bool IsConnecting
        {
            // The setter refreshes both Can properties and the toggle command, so the button greys
            // out while a search runs.
            get => _isConnecting;
            set
            {
                if (SetProperty(ref _isConnecting, value))
                {
                    OnPropertyChanged(nameof(CanEstablishConnection));
                    OnPropertyChanged(nameof(CanToggleConnection));
                    ToggleConnectionCommand.NotifyCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// In TCP mode the address must be non-blank; USB needs only that no attempt is running.
        /// For example, TCP with an address of "  " gives false, while USB with the same input
        /// gives true.
        /// </summary>
        public bool CanEstablishConnection
            => !IsConnecting && (!IsTcpMode || !string.IsNullOrWhiteSpace(IpAddressInput));

        /// <summary>
        /// Any state other than Disconnected allows toggling, including Connecting, so an attempt
        /// in progress can be answered with a disconnect.
        /// </summary>
        public bool CanToggleConnection
            => ConnectionState != DeviceConnectionState.Disconnected || CanEstablishConnection;

        [RelayCommand(CanExecute = nameof(CanToggleConnection))]
        private async Task ToggleConnection()
        {
            // Disconnected connects, Error disconnects first and then reconnects, and every other
            // state only disconnects.
            if (ConnectionState == DeviceConnectionState.Disconnected)
                await EstablishConnection();
            else if (ConnectionState == DeviceConnectionState.Error)
            {
                DisconnectDevice();
                await EstablishConnection();
            }
            else
                DisconnectDevice();
        }

        private void DisconnectDevice()
        {
            // The state is set locally right after the call, so the panel does not wait for a
            // Disconnected event.
            _controller.DisconnectFromDevice(_componentUId, true);
            ConnectionState = DeviceConnectionState.Disconnected;
            // The info fields return to the saved project values rather than being emptied.
            ClearDeviceInfo();
        }

        [RelayCommand(CanExecute = nameof(CanEstablishConnection))]
        private async Task EstablishConnection()
        {
            // This guard still holds when ToggleConnection calls the method directly, since that
            // call bypasses the command's CanExecute.
            if (IsConnecting)
            {
                return;
            }

            IsConnecting = true;
            ConnectionState = DeviceConnectionState.Connecting;

            try
            {
                // When the aggregate is gone the attempt ends as Disconnected, and the finally
                // block still clears IsConnecting.
                if (_controller.Find(_componentUId) is not DeviceAggregate device)
                {
                    ConnectionState = DeviceConnectionState.Disconnected;
                    return;
                }

                // TCP mode searches the single typed address, while any other mode uses USB
                // discovery. Neither search can be cancelled.
                var foundDevicesCoroutine = (ConnectionType == ConnectionType.TCP
                    ? (IDeviceFindingStrategy)new TcpSingleDeviceFindingStrategy(_findDevicesService, _getDeviceConfigService, IpAddressInput)
                    : new UsbDeviceFindingStrategy(_findDevicesService, _getDeviceConfigService)
                ).SearchAsync(CancellationToken.None);

                // This stays null when the search yields nothing, which CheckFoundDeviceInfo
                // reports as NotFound.
                DeviceInfo deviceInfo = null;

                // first device wins; remaining candidates (if multiple LANs are interconnected
                // via switches or wifi extenders) will be ignored
                await foreach (var candidate in foundDevicesCoroutine)
                {
                    deviceInfo = candidate.Info;
                    // Parameters are read only for the first candidate. Breaking out of await
                    // foreach disposes the enumerator, which ends the search.
                    deviceInfo.Parameters = await candidate.LoadParametersAsync(CancellationToken.None);
                    break;
                }

                var foundDeviceInfo = CheckFoundDeviceInfo(deviceInfo);
                switch (foundDeviceInfo.Item1)
                {
                    case FoundDeviceStatus.Ok:

                        // The aggregate is filled from the found device and saved before
                        // ConnectToDevice is called. The displayed info, the success notice and
                        // the Connected state follow that call.
                        device.FillWithDeviceInfo(deviceInfo!);

                        _controller.Save(_componentUId);
                        _controller.ConnectToDevice(_componentUId);

                        ShowDeviceInfo(deviceInfo);
                        _notificationService.ShowSuccess(string.Format(NR.ConnectionEstablished, device.Name));
                        ConnectionState = DeviceConnectionState.Connected;
                        break;

                    case FoundDeviceStatus.NotFound:
                        ConnectionState = DeviceConnectionState.Disconnected;
                        _notificationService.ShowError(string.Format(NR.ConnectionFailed, device.Name));
                        break;

                    case FoundDeviceStatus.AlreadyAdded:
                        ConnectionState = DeviceConnectionState.Disconnected;
                        // Item2 holds the name of the project device that already owns this unit.
                        _notificationService.ShowError(string.Format(NR.ConnectionFailedAnotherDeviceDetails, foundDeviceInfo.Item2));
                        break;

                    case FoundDeviceStatus.AnotherModel:
                    case FoundDeviceStatus.AnotherName:
                    case FoundDeviceStatus.AnotherNumber:
                    case FoundDeviceStatus.AnotherVersion:
                        ConnectionState = DeviceConnectionState.Disconnected;
                        // A model mismatch gets details naming the found model, while name, number
                        // and version mismatches share the version details text.
                        _notificationService.ShowError(
                            string.Format(NR.ConnectionFailed, device.Name),
                            foundDeviceInfo.Item1 == FoundDeviceStatus.AnotherModel
                                ? string.Format(NR.ConnectionFailedIncompatibleModelDetails, foundDeviceInfo.Item2)
                                : NR.ConnectionFailedIncompatibleVersionDetails);
                        break;

                    default:
                        // No current enum value reaches this line. If it were reached, the
                        // exception would be caught below like any other failure.
                        throw new ArgumentOutOfRangeException();
                }
            }
            catch (Exception ex)
            {
                // A search or read that throws ends the attempt, as one that finds nothing does.
                ConnectionState = DeviceConnectionState.Disconnected;
                // The exception goes to the error channel, and the finally block still clears
                // IsConnecting.
                await _errorChannel.Send(ex);
            }
            finally
            {
                IsConnecting = false;
            }
        }

        /// <summary>
        /// Outcome of checking a found unit against the project device; each value selects one
        /// notification branch in EstablishConnection.
        /// </summary>
        private enum FoundDeviceStatus
        {
            Ok,
            NotFound,
            AlreadyAdded,
            AnotherName,
            AnotherNumber,
            AnotherVersion,
            AnotherModel
        }

        /// <summary>
        /// When both sides have a valid algorithm, the group, name, number and version are compared
        /// ordinally; otherwise the factory name and firmware are compared. The first mismatch
        /// wins, and Item2 carries the found unit's value. For example, equal groups but different
        /// names give AnotherName with the found algorithm's name.
        /// </summary>
        private Tuple<FoundDeviceStatus, string> CompareDeviceInfo(DeviceAggregate device, DeviceInfo deviceInfo)
        {
            if (deviceInfo.Algorithm.IsValid && device.Algorithm.IsValid) // compare by algo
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
                // compare by device type and firmware version
                if (string.CompareOrdinal(deviceInfo.GetFactoryName(), device.GetFactoryName()) != 0)
                    return new Tuple<FoundDeviceStatus, string>(FoundDeviceStatus.AnotherModel, deviceInfo.GetFactoryName());

                if (string.CompareOrdinal(deviceInfo.FirmwareVersion, device.FirmwareVersion) != 0)
                    return new Tuple<FoundDeviceStatus, string>(FoundDeviceStatus.AnotherVersion, deviceInfo.FirmwareVersion);
            }

            return new Tuple<FoundDeviceStatus, string>(FoundDeviceStatus.Ok, string.Empty);
        }

        private Tuple<FoundDeviceStatus, string> CheckFoundDeviceInfo(DeviceInfo deviceInfo)
        {
            // A search that found nothing, and a missing aggregate, are both reported as NotFound
            // with an empty detail string.
            if (deviceInfo == null)
                return new Tuple<FoundDeviceStatus, string>(FoundDeviceStatus.NotFound, string.Empty);

            if (_controller.Find(_componentUId) is not DeviceAggregate device)
                return new Tuple<FoundDeviceStatus, string>(FoundDeviceStatus.NotFound, string.Empty);

            // A match on factory number means some device in the project already uses this unit.
            // If the comparison passes but that device is another one, the unit belongs to it and
            // is reported as AlreadyAdded with its name. A failed comparison is reported as the
            // mismatch itself.
            var anotherDevice = _controller.FindDevice(deviceInfo.FactoryNumber);
            if (anotherDevice != null)
            {
                var foundInfo = CompareDeviceInfo(device, deviceInfo);
                if (foundInfo.Item1 == FoundDeviceStatus.Ok && anotherDevice != device)
                    return new Tuple<FoundDeviceStatus, string>(FoundDeviceStatus.AlreadyAdded, anotherDevice.Name);

                return foundInfo;
            }

            // No project device uses this factory number, so only the comparison decides.
            return CompareDeviceInfo(device, deviceInfo);
        }

        private void ShowDeviceInfo(DeviceInfo? device)
        {
            // For TCP the IP address is shown; otherwise the serial port is shown. A null device
            // falls through to the serial-port branch and ends on the fallback, and empty strings
            // are not replaced here.
            ConnectedDeviceIpAddress = device?.ConnectionType == ConnectionType.TCP ?
                device.IpAddress : device?.SerialPort ?? EmptyFallback;
            ConnectedDeviceModel = device?.Name ?? EmptyFallback;
            ConnectedDeviceFirmwareVersion = device?.FirmwareVersion ?? EmptyFallback;
            ConnectedDeviceAlgorithmVersion = device?.Algorithm.Version ?? EmptyFallback;
        }

        /// <summary>
        /// Unlike ShowDeviceInfo, both null and empty values are replaced by the fallback.
        /// </summary>
        private void ShowDeviceInfoFromAggregate(DeviceAggregate device)
        {
            if (device == null)
                return;

            ConnectedDeviceIpAddress = device.ConnectionType == ConnectionType.TCP
                ? string.IsNullOrEmpty(device.IpAddress) ? EmptyFallback : device.IpAddress
                : string.IsNullOrEmpty(device.SerialPort) ? EmptyFallback : device.SerialPort;
            ConnectedDeviceModel = string.IsNullOrEmpty(device.Name) ? EmptyFallback : device.Name;
            ConnectedDeviceFirmwareVersion = string.IsNullOrEmpty(device.FirmwareVersion) ? EmptyFallback : device.FirmwareVersion;
            ConnectedDeviceAlgorithmVersion = string.IsNullOrEmpty(device.Algorithm.Version) ? EmptyFallback : device.Algorithm.Version;
        }

        /// <summary>
        /// Parameters carry no address, so the address field keeps whatever it currently shows.
        /// </summary>
        private void ShowDeviceInfoFromParameters(DeviceParameters parameters)
        {
            ConnectedDeviceModel = string.IsNullOrEmpty(parameters.DeviceName) ? EmptyFallback : parameters.DeviceName;
            ConnectedDeviceFirmwareVersion = string.IsNullOrEmpty(parameters.FirmwareVersion) ? EmptyFallback : parameters.FirmwareVersion;
            ConnectedDeviceAlgorithmVersion = string.IsNullOrEmpty(parameters.Algorithm.Version) ? EmptyFallback : parameters.Algorithm.Version;
        }

        private void LoadConnectedDeviceInfo()
        {
            if (_controller.Find(_componentUId) is DeviceAggregate device)
                ShowDeviceInfoFromAggregate(device);
        }

        private void ClearDeviceInfo()
        {
            // Revert to the saved project values instead of wiping the display.
            LoadConnectedDeviceInfo();
        }

        public override void OnClosing()
        {
            // Base cleanup runs first, then the handler is detached so the controller no longer
            // calls into this view model.
            base.OnClosing();

            _controller.DeviceStatusChanged -= OnDeviceStatusChanged;
        }

        /// <summary>
        /// The tooltip is built from the validation errors that OnCommitIpAddress records for
        /// IpAddressInput.
        /// </summary>
        public object IpAddressErrorTooltip => GetSimpleErrorTooltip(nameof(IpAddressInput));
    }
}
