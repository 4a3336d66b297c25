/*
 * Runs a DHCP server on a chosen network adapter, and whenever the server acknowledges an address
 * it searches that address for devices and loads each device's configuration into bound lists. The
 * constructor wires everything together: it lists the adapters, subscribes to acknowledgements,
 * starts the server and then selects the first adapter. The selection pulls the server's address,
 * gateway and DNS values back into the inputs. Each input edit is validated, and a valid edit
 * pushes a new server config. Selected devices can be added to the project through the controller,
 * and Dispose detaches from and stops the server.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Windows.Input;

using AgentModel.Contract;


using Avalonia.Collections;
using Avalonia.Media;
using Avalonia.Threading;

using ConfigurationEditor.Application.Controllers;
using ConfigurationEditor.Application.Services;
using ConfigurationEditor.DeviceCommunication;
using ConfigurationEditor.DeviceCommunication.DhcpServer;
using ConfigurationEditor.Infrastructure.Details.Helpers;
using ConfigurationEditor.Infrastructure.Properties;



using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using EditorModule.MessageSystem;
using ConfigurationEditor.Infrastructure.Services;


namespace ConfigurationEditor.Infrastructure.Adapters.ViewModels;

internal partial class AssignIpAddressViewModel : ValidationViewModel, IDisposable
{
    private readonly DeviceController _controller;
    private readonly IDhcpServer _dhcpServer;
    private readonly IFindDevicesService _findDevicesService;
    private readonly IGetDeviceConfigService _getDeviceConfigService;
    private readonly INotificationService _notificationService;
    private readonly IAgent<LogMessage> _logAgent;


    public AssignIpAddressViewModel(
            IDhcpServer dhcpServer,
            IDomainController controller,
            IFindDevicesService findDevicesService,
            IGetDeviceConfigService getDeviceConfigService,
            INotificationService notificationService,
            IValidationService validationService,
            IAgent<LogMessage> logAgent,
            IErrorChannel errorChannel)
            : base(validationService, errorChannel)
    {
        _notificationService = notificationService;
        _dhcpServer = dhcpServer ?? throw new ArgumentNullException(nameof(dhcpServer));
        // The controller must be a DeviceController, because AddOnlineDevices and
        // GetDeviceTemplate are called on that type; any other IDomainController implementation
        // fails this cast.
        _controller = (DeviceController)(controller ?? throw new ArgumentNullException(nameof(controller)));
        _findDevicesService = findDevicesService ?? throw new ArgumentNullException(nameof(findDevicesService));
        _getDeviceConfigService = getDeviceConfigService ?? throw new ArgumentNullException(nameof(getDeviceConfigService));

        _logAgent = logAgent;

        AddDeviceCommand = new AsyncRelayCommand(AddDeviceAsync, CanAddDevices);
        // Both handlers below refresh derived text whenever the lists change, because the title
        // and status strings are computed on every read and are not stored.
        AssignedDevices.CollectionChanged += (_, _) => OnPropertyChanged(nameof(DeviceListTitle));
        SelectedDevices.CollectionChanged += (_, _) =>
        {
            // The add command's availability depends only on SelectedDevices, so it is requeried
            // here and nowhere else.
            OnPropertyChanged(nameof(SelectedDevicesStatusText));
            (AddDeviceCommand as IRelayCommand)?.NotifyCanExecuteChanged();
        };

        
        var interfaces = _dhcpServer.GetAvailableNetworkInterfaces()
            .Select(ni => new NetworkInterfaceItem(ni.Id, ni.Name, ni.Description, ni))
            .ToList();
        AvailableNetworkInterfaces = [.. interfaces];
        _dhcpServer.IpAcknowledged += OnIpAcknowledged;
        // Raising PropertyChanged here only refreshes the bindings with the field defaults; it
        // does not run the OnXChanged validators, which fire only through the generated setters.
        OnPropertyChanged(nameof(PortInput));
        OnPropertyChanged(nameof(SubnetMaskInput));
        OnPropertyChanged(nameof(AlternateDns1Input));
        OnPropertyChanged(nameof(AlternateDns2Input));
        OnPropertyChanged(nameof(AlternateDns3Input));

        // The adapter is selected only after Start, because SetDhcpServerConfig returns null while
        // the server does not report IsStarted; with this order the first selection can push a
        // config and fill the inputs.
        _dhcpServer.Start();

        SelectedNetworkInterface = AvailableNetworkInterfaces.FirstOrDefault();

    }

    /// <summary>
    /// This is optional; when it is unset, GoBack does nothing.
    /// </summary>
    public Action? NavigateBack { get; set; }

    [RelayCommand]
    private void GoBack() => NavigateBack?.Invoke();

    [RelayCommand]
    private void ToggleNetworkSettings() => NetworkSettingsVisible = !NetworkSettingsVisible;

    [RelayCommand]
    private void ToggleAdvancedSettings() => AdvancedSettingsVisible = !AdvancedSettingsVisible;

    public ObservableCollection<NetworkInterfaceItem> AvailableNetworkInterfaces { get; }


    [RelayCommand]
    private void DeviceListTextPointerReleased() => DeviceListBlockVisible = !DeviceListBlockVisible;

 
    public bool IsSearchingDevices
    {
        get => _isSearchingDevices;
        set
        {
            // StatusText and IsBusy are raised only when the flag actually changes, since
            // SetProperty returns false for an equal value.
            if (SetProperty(ref _isSearchingDevices, value))
            {
                OnPropertyChanged(nameof(IsBusy));
                OnPropertyChanged(nameof(StatusText));
            }
        }
    }
    private bool _isSearchingDevices;

    public bool IsBusy => IsSearchingDevices;

    public string StatusText => IsSearchingDevices ? Resources.LoadingConfiguration : string.Empty;

    public string DeviceListTitle =>
        $"{Resources.AssignedIpFor} {PluralHelper.FormatPlural(AssignedDevices.Count, Resources.Device_Singular, Resources.Device_Genitive_Singular, Resources.Device_Genitive_Plural)}";

    /// <summary>
    /// With an empty selection the fixed none text is shown; otherwise the count is formatted with
    /// the three supplied noun forms.
    /// </summary>
    public string SelectedDevicesStatusText => !SelectedDevices.Any() ? Resources.SelectedNoneDevices : $"{Resources.Selected} {PluralHelper.FormatPlural(SelectedDevices.Count, Resources.Device_Singular, Resources.Device_Genitive_Singular, Resources.Device_Genitive_Plural)}";

    public ObservableCollection<DeviceInfoViewModel> AssignedDevices { get; } = [];

    public ObservableCollection<DeviceInfoViewModel> SelectedDevices { get; } = [];

    public ICommand AddDeviceCommand { get; }

    private bool CanAddDevices() => GetDevicesToAdd().Any();

    /// <summary>
    /// Devices whose DeviceInfo is null are dropped; Cast only narrows the static type after that
    /// filter.
    /// </summary>
    private IEnumerable<DeviceInfo> GetDevicesToAdd() =>
        SelectedDevices
            .Select(x => x.DeviceInfo)
            .Where(x => x != null)
            .Cast<DeviceInfo>();

    private async Task AddDeviceAsync()
    {
        var devicesToAdd = GetDevicesToAdd().ToList();

        if (devicesToAdd.Count == 0)
            return;

        AddDevicesResult result = await _controller.AddOnlineDevices(devicesToAdd);
        
        // One error notification is shown for each device the controller reports as already in the
        // project; newly added devices produce no message.
        if (result.AlreadyExisted.Count > 0)
        {
            foreach (var device in result.AlreadyExisted)
            {
                _notificationService.ShowError(
                    NotificationResources.DeviceAlreadyAddedTitle,
                    string.Format(NotificationResources.DeviceAlreadyAdded, device.Name)
                );
            }
        }
    }

    private DhcpServerProperties? SetDhcpServerConfig()
    {
        try
        {
            // Nothing is pushed while the server is not started, and the caller gets null in that
            // case.
            if (!_dhcpServer.IsStarted)
                return null;

            // If the text does not parse, ipOut stays null and is passed on as the address.
            IPAddress.TryParse(IpAddressInput, out var ipOut);

            // IPAddress.Parse throws FormatException on an invalid mask or DNS text, and a missing
            // adapter throws on .Interface; the catch turns all of these into a null result. The
            // preferred DNS leads the list, ahead of the alternates.
            var cfg = new DhcpServerConfig(
                device: SelectedNetworkInterface.Interface,
                ipAddress: ipOut,
                subnetMask: IPAddress.Parse(SubnetMaskInput),
                dnsServers: new List<IPAddress>
                {
                    IPAddress.Parse(PreferredDnsInput),
                    IPAddress.Parse(AlternateDns1Input),
                    IPAddress.Parse(AlternateDns2Input),
                    IPAddress.Parse(AlternateDns3Input)
                }
            );

            return _dhcpServer.SetConfig(cfg);
        }
        catch
        {
            // ignored
        }
        return null;
    }

    /// <summary>
    /// This is an async void event handler, so an exception that escaped would not reach the server
    /// that raised the event; the whole body is therefore wrapped, failures are logged, and the
    /// busy flag is always reset in finally.
    /// </summary>
    private async void OnIpAcknowledged(object? sender, IPAddress ip)
    {
        try
        {
            await Dispatcher.UIThread.InvokeAsync(() => IsSearchingDevices = true);
            // Results from the previous acknowledgement are cleared on the UI thread before the
            // search, because these collections are bound to the view.
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                AssignedDevices.Clear();
                SelectedDevices.Clear();
                SelectedDevice = null;
            });

            var ipString = ip.ToString();

            var devices = await _findDevicesService
                .FindTcpDeviceAsync(ipString, CancellationToken.None);

            // When no device is found, the lists stay empty and finally still clears the busy
            // flag.
            if (devices.Count == 0) return;

            foreach (var device in devices)
            {
                var deviceVm = new DeviceInfoViewModel(device);

                // The template lookup and the list insert both run on the UI thread, so the row
                // appears already enriched whenever a template exists.
                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    var templateDevice = _controller.GetDeviceTemplate(device);
                    if (templateDevice != null)
                    {
                        deviceVm.EnrichWithTemplateDevice(templateDevice);
                    }
                    AssignedDevices.Add(deviceVm);
                });

                // Parameters are fetched after the row is added, so a device is listed before its
                // configuration arrives; every device found here is queried with the same address
                // string.
                device.Parameters = await _getDeviceConfigService
                        .GetTcpDeviceConfigAsync(ipString, CancellationToken.None);
            }
        }
        catch (Exception ex)
        {
            await _logAgent.Send(new LogMessage(ex.Message));
        }
        finally
        {
            await Dispatcher.UIThread.InvokeAsync(() => IsSearchingDevices = false);
        }
    }

    public void Dispose()
    {
        // Unsubscribing before Stop keeps a late acknowledgement from starting a search on a
        // disposed screen.
        _dhcpServer.IpAcknowledged -= OnIpAcknowledged;
        _dhcpServer.Stop();
    }


    /// <summary>
    /// Each tooltip is looked up by the same input property name that the matching handler passes
    /// to ProcessValidationResult.
    /// </summary>
    public object IpAddressErrorTooltip => GetSimpleErrorTooltip(nameof (IpAddressInput));
    public object DefaultGatewayErrorTooltip => GetSimpleErrorTooltip(nameof(DefaultGatewayInput));
    public object PortErrorTooltip => GetSimpleErrorTooltip(nameof(PortInput));
    public object SubnetMaskErrorTooltip => GetSimpleErrorTooltip(nameof(SubnetMaskInput));
    public object PreferredDnsErrorTooltip => GetSimpleErrorTooltip(nameof(PreferredDnsInput));
    public object AlternateDns1ErrorTooltip => GetSimpleErrorTooltip(nameof(AlternateDns1Input));
    public object AlternateDns2ErrorTooltip => GetSimpleErrorTooltip(nameof(AlternateDns2Input));
    public object AlternateDns3ErrorTooltip => GetSimpleErrorTooltip(nameof(AlternateDns3Input));

    [ObservableProperty] private string _ipAddressInput = string.Empty;
    [ObservableProperty] private string _portInput = "502";
    [ObservableProperty] private string _subnetMaskInput = "255.255.255.0";
    [ObservableProperty] private string _defaultGatewayInput = string.Empty;
    [ObservableProperty] private string _preferredDnsInput = "10.2.12.2";
    [ObservableProperty] private string _alternateDns1Input = "77.88.8.8";
    [ObservableProperty] private string _alternateDns2Input = "8.8.4.4";
    [ObservableProperty] private string _alternateDns3Input = "8.8.8.8";

    [ObservableProperty] private bool _networkSettingsVisible = true;
    [ObservableProperty] private bool _advancedSettingsVisible = false;

    [ObservableProperty] private NetworkInterfaceItem _selectedNetworkInterface = null!;

    [ObservableProperty] public DeviceInfoViewModel _selectedDevice = null!;

    [ObservableProperty] private bool _deviceListBlockVisible = true;


    /// <summary>
    /// Each input handler follows the same path: validate, record the result under the property
    /// name, and push a new server config only on success, so an invalid edit leaves the previous
    /// config in place.
    /// </summary>
    partial void OnIpAddressInputChanged(string value)
    {
        var result = _validationService.ValidateIpAddress(
            value,
            InputFieldResources.IpAddressField);

        ProcessValidationResult(result, nameof(IpAddressInput));
        if (result.IsSuccess)
        {
            SetDhcpServerConfig();
        }
    }

    partial void OnPortInputChanged(string value)
    {
        // The bounds 1 and 65535 are passed as the allowed range, so "0" fails while "502" passes.
        var result = _validationService.ValidateIntegerValue(
            value,
            1,
            65535,
            InputFieldResources.PortField);

        ProcessValidationResult(result, nameof(PortInput));
        if (result.IsSuccess)
            {
                SetDhcpServerConfig();
            }
    }

    partial void OnSubnetMaskInputChanged(string value)
    {
        var result = _validationService.ValidateSubnetMask(
            value,
            InputFieldResources.SubnetMaskField);    
        
        ProcessValidationResult(result, nameof(SubnetMaskInput));
        if (result.IsSuccess)
            {
                SetDhcpServerConfig();
            }
    }

    partial void OnDefaultGatewayInputChanged(string value)
    {
        var result = _validationService.ValidateIpAddress(
            value,
            InputFieldResources.DefaultGatewayField);

        ProcessValidationResult(result, nameof(DefaultGatewayInput));
        if (result.IsSuccess)
            {
                SetDhcpServerConfig();
            }
    }

    partial void OnPreferredDnsInputChanged(string value)
    {
        var result = _validationService.ValidateIpAddress(
            value,
            InputFieldResources.PreferredDnsField);
        
        ProcessValidationResult(result, nameof(PreferredDnsInput));
        if (result.IsSuccess)
            {
                SetDhcpServerConfig();
            }
    }

    partial void OnAlternateDns1InputChanged(string value)
    {
        var result = _validationService.ValidateIpAddress(
            value,
            InputFieldResources.AlternateDns1Field);
            
        ProcessValidationResult(result, nameof(AlternateDns1Input));
        if(result.IsSuccess)
        {
            SetDhcpServerConfig();
        }
    }
    
    partial void OnAlternateDns2InputChanged(string value)
    {
        var result = _validationService.ValidateIpAddress(
            value,
            InputFieldResources.AlternateDns2Field);
            
        ProcessValidationResult(result, nameof(AlternateDns2Input));
        if(result.IsSuccess)
        {
            SetDhcpServerConfig();
        }
    }
    
    partial void OnAlternateDns3InputChanged(string value)
    {
        var result = _validationService.ValidateIpAddress(
            value,
            InputFieldResources.AlternateDns3Field);
            
        ProcessValidationResult(result, nameof(AlternateDns3Input));
        if(result.IsSuccess)
        {
            SetDhcpServerConfig();
        }
    }

    partial void OnSelectedNetworkInterfaceChanged(NetworkInterfaceItem value)
    {
        // A null selection is ignored and no config is pushed for it.
        if (value == null)
            return;

        // The values returned by the server are written back to the inputs; a null result (server
        // not started or a parse failure) leaves the inputs unchanged.
        var newConfig = SetDhcpServerConfig();
        if (newConfig == null)
            return;

        // Assigning through the generated setters runs the matching validators, and a successful
        // validation calls SetDhcpServerConfig again; a value equal to the current one triggers
        // nothing.
        IpAddressInput = newConfig.IpAddress;
        DefaultGatewayInput = newConfig.DefaultGateway;
        PreferredDnsInput = newConfig.PreferredDns;
    }
}
