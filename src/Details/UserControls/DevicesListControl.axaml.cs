/*
 * Shows a list of devices and keeps three things in step: each device's IsSelected flag, a
 * select-all checkbox value, and a SelectedDevices collection supplied from outside. When
 * ItemsSource is replaced, the control moves its collection and per-device PropertyChanged
 * subscriptions from the old collection to the new one, and adds or removes in the collection do
 * the same per device. Any IsSelected change recomputes the select-all value and refills
 * SelectedDevices. Setting SelectAllDevices pushes the value onto every device, and the shared
 * _updatingSelectAll flag stops the two directions from feeding back into each other.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using ConfigurationEditor.Infrastructure.Adapters.Behaviors;
using ConfigurationEditor.Infrastructure.Adapters.ViewModels;
using ConfigurationEditor.Infrastructure.Properties;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace ConfigurationEditor.Infrastructure.Details.UserControls;

public partial class DevicesListControl : UserControl
{
    // Item source (ObservableCollection of DeviceInfoViewModel)
    public static readonly StyledProperty<ObservableCollection<DeviceInfoViewModel>?> ItemsSourceProperty =
        AvaloniaProperty.Register<DevicesListControl, ObservableCollection<DeviceInfoViewModel>?>(nameof(ItemsSource));

    // Selected items
    public static readonly StyledProperty<ObservableCollection<DeviceInfoViewModel>?> SelectedDevicesProperty =
        AvaloniaProperty.Register<DevicesListControl, ObservableCollection<DeviceInfoViewModel>?>(nameof(SelectedDevices));

    public static readonly StyledProperty<bool> IsSearchingDevicesProperty =
    AvaloniaProperty.Register<DevicesListControl, bool>(nameof(IsSearchingDevices));

    public static readonly StyledProperty<DeviceInfoViewModel?> SelectedDeviceProperty =
        AvaloniaProperty.Register<DevicesListControl, DeviceInfoViewModel?>(nameof(SelectedDevice));

    // Add Device command
    public static readonly StyledProperty<ICommand?> AddDeviceCommandProperty =
        AvaloniaProperty.Register<DevicesListControl, ICommand?>(nameof(AddDeviceCommand));

    // Header title
    public static readonly StyledProperty<string> TitleProperty =
        AvaloniaProperty.Register<DevicesListControl, string>(nameof(Title), string.Empty);

    // Header selection status text (e.g. "1/4")
    public static readonly StyledProperty<string> SelectionStatusTextProperty =
        AvaloniaProperty.Register<DevicesListControl, string>(nameof(SelectionStatusText), string.Empty);

    // Select-all checkbox state
    public static readonly StyledProperty<bool> SelectAllDevicesProperty =
        AvaloniaProperty.Register<DevicesListControl, bool>(nameof(SelectAllDevices));

    // Visibility of the device list block
    public static readonly StyledProperty<bool> DeviceListBlockVisibleProperty =
        AvaloniaProperty.Register<DevicesListControl, bool>(nameof(DeviceListBlockVisible), defaultValue: true);

    public ObservableCollection<DeviceInfoViewModel>? ItemsSource
    {
        get => GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public ObservableCollection<DeviceInfoViewModel>? SelectedDevices
    {
        get => GetValue(SelectedDevicesProperty);
        set => SetValue(SelectedDevicesProperty, value);
    }

    public DeviceInfoViewModel? SelectedDevice
    {
        get => GetValue(SelectedDeviceProperty);
        set => SetValue(SelectedDeviceProperty, value);
    }

    public bool IsSearchingDevices
    {
        get => GetValue(IsSearchingDevicesProperty);
        set => SetValue(IsSearchingDevicesProperty, value);
    }

    public ICommand? AddDeviceCommand
    {
        get => GetValue(AddDeviceCommandProperty);
        set => SetValue(AddDeviceCommandProperty, value);
    }

    public string Title
    {
        get => GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public string SelectionStatusText
    {
        get => GetValue(SelectionStatusTextProperty);
        set => SetValue(SelectionStatusTextProperty, value);
    }

    public bool SelectAllDevices
    {
        get => GetValue(SelectAllDevicesProperty);
        set => SetValue(SelectAllDevicesProperty, value);
    }

    public bool DeviceListBlockVisible
    {
        get => GetValue(DeviceListBlockVisibleProperty);
        set => SetValue(DeviceListBlockVisibleProperty, value);
    }

    public ICommand DeviceListTextPointerReleasedCommand { get; }

    public DevicesListControl()
    {
        // The command is assigned before InitializeComponent because this get-only property raises
        // no change notification, so it must already hold its value when the markup loads. It has
        // no CanExecute condition and flips the list block's visibility on each run.
        DeviceListTextPointerReleasedCommand = new RelayCommand(() => DeviceListBlockVisible = !DeviceListBlockVisible);
        InitializeComponent();
    }

    /// <summary>
    /// True while the control itself is writing SelectAllDevices or the devices' IsSelected values,
    /// so that each side's change handler ignores writes made by the other.
    /// </summary>
    private bool _updatingSelectAll;

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);

        if (change.Property == ItemsSourceProperty)
        {
            // The old collection is passed along so its subscriptions can be dropped before the
            // new collection's are added.
            OnItemsSourceChanged(change.GetOldValue<ObservableCollection<DeviceInfoViewModel>?>(), change.GetNewValue<ObservableCollection<DeviceInfoViewModel>?>());
        }
        else if (change.Property == SelectAllDevicesProperty && !_updatingSelectAll)
        {
            // With no ItemsSource, a checkbox change has nothing to apply to and the value simply
            // stays as set.
            if (ItemsSource is not null)
            {
                _updatingSelectAll = true;
                try
                {
                    var selectAll = SelectAllDevices;
                    // Each assignment raises the device's PropertyChanged event. UpdateSelectAll
                    // returns early because the flag is set, but UpdateSelected still runs once
                    // per device, so four devices mean four rebuilds of SelectedDevices.
                    foreach (var d in ItemsSource)
                    {
                        d.IsSelected = selectAll;
                    }
                }
                finally
                {
                    // Reset in finally so that a throwing IsSelected setter cannot leave the
                    // control ignoring every later checkbox change.
                    _updatingSelectAll = false;
                }
            }
        }
    }

    private void OnItemsSourceChanged(ObservableCollection<DeviceInfoViewModel>? oldSource, ObservableCollection<DeviceInfoViewModel>? newSource)
    {
        // Unsubscribing the old devices first means that devices no longer shown cannot trigger
        // selection updates against the new source.
        if (oldSource is not null)
        {
            oldSource.CollectionChanged -= OnDevicesCollectionChanged;
            foreach (var d in oldSource)
            {
                d.PropertyChanged -= OnDevicePropertyChanged;
            }
        }

        if (newSource is not null)
        {
            newSource.CollectionChanged += OnDevicesCollectionChanged;
            foreach (var d in newSource)
            {
                d.PropertyChanged += OnDevicePropertyChanged;
            }
        }

        // Both the checkbox and SelectedDevices are recomputed immediately, because the new
        // collection may already contain selected devices.
        UpdateSelectAll();
        UpdateSelected();
    }

    private void OnDevicesCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        if (e.NewItems is not null)
        {
            // The foreach casts each added item to DeviceInfoViewModel.
            foreach (DeviceInfoViewModel d in e.NewItems)
            {
                d.PropertyChanged += OnDevicePropertyChanged;
            }
        }

        if (e.OldItems is not null)
        {
            foreach (DeviceInfoViewModel d in e.OldItems)
            {
                d.PropertyChanged -= OnDevicePropertyChanged;
            }
        }

        UpdateSelectAll();
        UpdateSelected();
    }

    private void OnDevicePropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(DeviceInfoViewModel.IsSelected))
        {
            // Changes to any other device property are ignored, so only selection changes cause a
            // recount.
            UpdateSelectAll();
            UpdateSelected();
        }
    }

    private void UpdateSelectAll()
    {
        if (_updatingSelectAll)
            return;

        // For a null ItemsSource the lifted comparison null > 0 is false, and an empty list also
        // gives false. Three devices that are all selected give true, while two selected out of
        // three give false.
        var allSelected = ItemsSource?.Count > 0 && ItemsSource.All(d => d.IsSelected);
        if (SelectAllDevices == allSelected)
            return;

        // The flag stops OnPropertyChanged from pushing the recomputed value back onto the
        // devices. For example, if one device of three is unticked, allSelected becomes false, and
        // without the flag the other two would be deselected as well. SetCurrentValue changes the
        // value without replacing a binding on the property.
        _updatingSelectAll = true;
        SetCurrentValue(SelectAllDevicesProperty, allSelected);
        _updatingSelectAll = false;
    }

    private void UpdateSelected()
    {
        // Does nothing when no SelectedDevices collection has been supplied.
        var selectedDevices = SelectedDevices;
        if (selectedDevices is null)
            return;

        // When there is no ItemsSource, SelectedDevices keeps its previous contents.
        if (ItemsSource is not null)
        {
            selectedDevices.Clear();
            // The collection is rebuilt by clearing it and re-adding in ItemsSource order, so
            // observers see one Reset followed by one Add per selected device. Afterwards,
            // AddDeviceCommand re-queries CanExecute, but only when it is an IRelayCommand.
            foreach (var d in ItemsSource.Where(d => d.IsSelected))
            {
                selectedDevices.Add(d);
            }
            (AddDeviceCommand as IRelayCommand)?.NotifyCanExecuteChanged();
        }
    }
}
