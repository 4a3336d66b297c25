/*
 * Runs a DHCP server on a chosen network adapter, finds each device that takes an address from it
 * over TCP, and lets the user add selected devices through the domain controller. The constructor
 * fills the adapter list, subscribes to the server's acknowledgment event and starts the server.
 * Edits to the network fields push a new server config as soon as they parse. Each acknowledgment
 * clears both device lists, searches the acknowledged address, adds a view model per device found
 * and loads that device's parameters. Dispose detaches the handler and stops the server.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ConfigurationEditor.Application.Controllers;
using ConfigurationEditor.DeviceCommunication.DhcpServer;
using ConfigurationEditor.Application.Services;

using ConfigurationEditor.Infrastructure.Details.Helpers;
using ConfigurationEditor.Infrastructure.Properties;
using ConfigurationEditor.Infrastructure.Services;

using AgentModel.Contract;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows.Input;
using ConfigurationEditor.Infrastructure.Extentions;
using ConfigurationEditor.Application.Helpers;
using ConfigurationEditor.DeviceCommunication;
using Avalonia.Threading;

namespace ConfigurationEditor.Infrastructure.Adapters.ViewModels;

public partial class AssignIpAddressViewModel : ObservableObject, IDisposable
{
    private readonly DeviceController _controller;
    private readonly IDhcpServer _dhcpServer;
    private readonly IFindDevicesService _findDevicesService;
    private readonly IGetDeviceConfigService _getDeviceConfigService;
    private readonly INotificationService _notificationService;
    private readonly IAgent<LogMessage> _logAgent;

    /// <summary>
    /// IpAddress may stay empty and then reaches the config as null. The mask and DNS defaults must
    /// parse, because GetDhcpServerConfig parses them strictly.
    /// </summary>
    [ObservableProperty] private string _ipAddress = string.Empty;
    [ObservableProperty] private string _port = "502";
    [ObservableProperty] private string _subnetMask = "255.255.255.0";
    [ObservableProperty] private string _defaultGateway = string.Empty;
    [ObservableProperty] private string _preferredDns = "10.2.12.2";
    [ObservableProperty] private string _alternateDns1 = "77.88.8.8";
    [ObservableProperty] private string _alternateDns2 = "8.8.4.4";
    [ObservableProperty] private string _alternateDns3 = "8.8.8.8";
    [ObservableProperty] private bool _networkSettingsVisible = true;
    
    [ObservableProperty] private bool _advancedSettingsVisible;
    [ObservableProperty] private NetworkInterfaceItem _selectedNetworkInterface;
    [ObservableProperty] private bool _deviceListBlockVisible = true;
    [ObservableProperty] public DeviceInfoViewModel _selectedDevice;
    /// <summary>
    /// Backs IsSearchingDevices, which is written by hand so that IsBusy and StatusText are raised
    /// with it.
    /// </summary>
    private bool _isSearchingDevices;
    public ObservableCollection<DeviceInfoViewModel> AssignedDevices { get; } = [];
    public ObservableCollection<DeviceInfoViewModel> SelectedDevices { get; } = [];

    public AssignIpAddressViewModel(
        IDhcpServer dhcpServer,
        IDomainController controller,
        IFindDevicesService findDevicesService,
        IGetDeviceConfigService getDeviceConfigService,
        INotificationService notificationService,
        IAgent<LogMessage> logAgent)
    {
        _notificationService = notificationService;
        _dhcpServer = dhcpServer ?? throw new ArgumentNullException(nameof(dhcpServer));
        // The cast throws InvalidCastException for any IDomainController that is not a
        // DeviceController.
        _controller = (DeviceController)(controller ?? throw new ArgumentNullException(nameof(controller)));
        _findDevicesService = findDevicesService ?? throw new ArgumentNullException(nameof(findDevicesService));
        _getDeviceConfigService = getDeviceConfigService ?? throw new ArgumentNullException(nameof(getDeviceConfigService));
        _logAgent = logAgent;

        AddDeviceCommand = new AsyncRelayCommand(AddDeviceAsync, CanAddDevices);

        // Recomputes DeviceListTitle whenever a device is added or the list is cleared.
        AssignedDevices.CollectionChanged += (_, _) => OnPropertyChanged(nameof(DeviceListTitle));
        // A change in selection can enable or disable AddDeviceCommand, so its CanExecute is
        // re-queried here.
        SelectedDevices.CollectionChanged += (_, _) =>
        {
            OnPropertyChanged(nameof(SelectedDevicesStatusText));
            (AddDeviceCommand as IRelayCommand)?.NotifyCanExecuteChanged();
        };
        var items = _dhcpServer.GetAvailableNetworkInterfaces()
            .Select(ni => new NetworkInterfaceItem(ni.Id, ni.Name, ni.Description, ni))
            .ToList();
        AvailableNetworkInterfaces = new ObservableCollection<NetworkInterfaceItem>(items);
        // If an adapter exists, this assignment fires OnSelectedNetworkInterfaceChanged, which
        // pushes a config before the event is wired and the server starts.
        SelectedNetworkInterface = AvailableNetworkInterfaces.FirstOrDefault();

        _dhcpServer.IpAcknowledged += OnIpAcknowledged;

        _dhcpServer.Start();
    }

    public Action NavigateBack { get; set; }
    [RelayCommand] private void GoBack() => NavigateBack?.Invoke();


    [RelayCommand] private void ToggleNetworkSettings() => NetworkSettingsVisible = !NetworkSettingsVisible;

    [RelayCommand] private void ToggleAdvancedSettings() => AdvancedSettingsVisible = !AdvancedSettingsVisible;

    public ObservableCollection<NetworkInterfaceItem> AvailableNetworkInterfaces { get; }

    [RelayCommand] private void DeviceListTextPointerReleased() => DeviceListBlockVisible = !DeviceListBlockVisible;

    public bool IsSearchingDevices
    {
        get => _isSearchingDevices;
        // SetProperty returns false when the value is unchanged, so the dependent notifications
        // fire only on a real change.
        set
        {
            if (SetProperty(ref _isSearchingDevices, value))
            {
                OnPropertyChanged(nameof(IsBusy));
                OnPropertyChanged(nameof(StatusText));
            }
        }
    }

    public bool IsBusy => IsSearchingDevices;
    public string StatusText => IsSearchingDevices ? Resources.LoadingConfiguration : string.Empty;
    

    /// <summary>
    /// The assigned-device count and three word forms go to PluralHelper.FormatPlural, which
    /// chooses the wording.
    /// </summary>
    public string DeviceListTitle => $"{Resources.AssignedIpFor} {PluralHelper.FormatPlural(AssignedDevices.Count, 
        Resources.Device_Singular, 
        Resources.Device_Genitive_Singular,
        Resources.Device_Genitive_Plural)}";

    public string SelectedDevicesStatusText
    {
        get
        {
            if (!SelectedDevices.Any()) return Resources.SelectedNoneDevices;
            return $"{Resources.Selected} {PluralHelper.FormatPlural(SelectedDevices.Count, Resources.Device_Singular, Resources.Device_Genitive_Singular, Resources.Device_Genitive_Plural)}";
        }
    }

    public ICommand AddDeviceCommand { get; }

    private bool CanAddDevices()
    {
        return GetDevicesToAdd().Any();
    }

    private IEnumerable<DeviceInfo> GetDevicesToAdd()
    {
        // Selected entries whose DeviceInfo is null are dropped, so CanAddDevices is false when
        // only such entries are selected.
        return SelectedDevices.Select(x => x.DeviceInfo).Where(x => x is not null).Cast<DeviceInfo>();
    }

    private async Task AddDeviceAsync()
    {
        var devicesToAdd = GetDevicesToAdd().ToList();
        if (devicesToAdd.Count == 0) return;

        // Devices the controller already holds are reported back rather than added again; each one
        // gets its own error notification.
        var result = await _controller.AddOnlineDevices(devicesToAdd);

        if (result.AlreadyExisted.Count > 0)
        {
            foreach (var d in result.AlreadyExisted)
            {
                _notificationService.ShowError(Properties.NotificationResources.DeviceAlreadyAddedTitle,
                                     string.Format(Properties.NotificationResources.DeviceAlreadyAdded, d.Name));
            }
        }
    }

    private DhcpServerConfig GetDhcpServerConfig()
    {
        // An unparsable IpAddress becomes null here. The mask and the four DNS fields must parse,
        // because IPAddress.Parse throws on bad text; SetDhcpServerConfig pushes nothing then.
        IPAddress.TryParse(IpAddress, out var ipAddress);
        return new DhcpServerConfig(
            SelectedNetworkInterface.Interface,
            ipAddress,
            IPAddress.Parse(SubnetMask),
        [
            IPAddress.Parse(PreferredDns), IPAddress.Parse(AlternateDns1), IPAddress.Parse(AlternateDns2), IPAddress.Parse(AlternateDns3)
        ]);
    }

    private DhcpServerProperties? SetDhcpServerConfig()
    {
        // With no adapter there is nothing to configure, and a field left mid-edit does not
        // parse; in both cases no config is pushed.
        if (SelectedNetworkInterface is null) return null;
        try
        {
            return _dhcpServer.SetConfig(GetDhcpServerConfig());
        }
        catch (FormatException)
        {
            return null;
        }
    }

    /// <summary>
    /// The handler is async void, so the catch sends every failure to the log agent and none is
    /// rethrown. All collection and property changes go through Dispatcher.UIThread.
    /// </summary>
    private async void OnIpAcknowledged(object sender, IPAddress ip)
    {
        try
        {
            // Busy is set before the lists are cleared, and the finally block resets it, even on
            // the early return when nothing is found.
            await Dispatcher.UIThread.InvokeAsync(() => IsSearchingDevices = true);
            await Dispatcher.UIThread.InvokeAsync
            (() =>
            {
                // Each acknowledgment replaces the previous results. Devices and selections from
                // an earlier address are discarded.
                AssignedDevices.Clear();
                SelectedDevices.Clear();
                SelectedDevice = null;
            });

            var ipString = ip.ToString();
            // CancellationToken.None means neither this search nor the later config reads can be
            // cancelled, including by Dispose.
            var devices = await _findDevicesService.FindTcpDeviceAsync(ipString, CancellationToken.None);

            if (devices.Count == 0)
                return;

            foreach (var device in devices)
            {
                var deviceVm = new DeviceInfoViewModel(device);

                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    // A template lookup that returns null leaves the view model with only the
                    // discovered device data.
                    var template = _controller.GetDeviceTemplate(device);
                    if (template is not null)
                        deviceVm.EnrichWithTemplateDevice(template);

                    AssignedDevices.Add(deviceVm);
                });

                // Parameters are read after the view model is already in AssignedDevices. Every
                // device in one result uses the same acknowledged address.
                device.Parameters = await _getDeviceConfigService.GetTcpDeviceConfigAsync(ipString, CancellationToken.None);
            }
        }
        catch(Exception e)
        {
           await _logAgent.Send(new LogMessage(e.Message));
        }
        finally
        {
            await Dispatcher.UIThread.InvokeAsync(() => IsSearchingDevices = false);
        }
    }

    public void Dispose()
    {
        // The handler is detached before Stop, so it is no longer attached while the server shuts
        // down.
        _dhcpServer.IpAcknowledged -= OnIpAcknowledged;
        _dhcpServer.Stop();
    }

    /// <summary>
    /// These generated hooks run after the new value is stored. An edit that does not parse is
    /// ignored, so partial typing such as "192.168." sends nothing to the server.
    /// </summary>
    partial void OnIpAddressChanged(string value)
    {
        if (!IPAddress.TryParse(value, out _)) return;
        SetDhcpServerConfig();
    }

    partial void OnPortChanged(string value)
    {
        // Only whole numbers from 1 to 65535 count. "70000" or "abc" is ignored, while "502"
        // re-pushes a config built from the other fields, which does not include the port.
        if (!int.TryParse(value, out var portNumber) || portNumber is < 1 or > 65535) return;
        SetDhcpServerConfig();
    }

    partial void OnSubnetMaskChanged(string value)
    {
        if (!IPAddress.TryParse(value, out _)) return;
        SetDhcpServerConfig();
    }

    /// <summary>
    /// The gateway is not part of the config GetDhcpServerConfig builds. A valid gateway only
    /// re-pushes the current address, mask and DNS values.
    /// </summary>
    partial void OnDefaultGatewayChanged(string value)
    {
        if (!IPAddress.TryParse(value, out _)) return;
        SetDhcpServerConfig();
    }

    partial void OnPreferredDnsChanged(string value)
    {
        if (!IPAddress.TryParse(value, out _)) return;
        SetDhcpServerConfig();
    }

    partial void OnAlternateDns1Changed(string value)
    {
        if (!IPAddress.TryParse(value, out _)) return;
        SetDhcpServerConfig();
    }

    partial void OnAlternateDns2Changed(string value)
    {
        if (!IPAddress.TryParse(value, out _)) return;
        SetDhcpServerConfig();
    }

    partial void OnAlternateDns3Changed(string value)
    {
        if (!IPAddress.TryParse(value, out _)) return;
        SetDhcpServerConfig();
    }

    partial void OnSelectedNetworkInterfaceChanged(NetworkInterfaceItem value)
    {
        if (value == null) return;

        // A null result means the push did not happen, either because no adapter is selected or
        // because a field did not parse. The fields then keep their values.
        var config = SetDhcpServerConfig();
        if (config == null) return;

        // Each assignment fires its own change hook, which may push the config again once the new
        // value parses.
        IpAddress = config.IpAddress;
        DefaultGateway = config.DefaultGateway;
        PreferredDns = config.PreferredDns;
    }
}
