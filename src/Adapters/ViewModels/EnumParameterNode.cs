/*
 * Wraps an enumeration parameter for editing, keeping a selected option and a device option in
 * step with the underlying parameter object. Setting the selection writes back to the parameter,
 * raises change notifications for every dependent display property and asks the parent to refresh
 * its indicators. The value properties expose option labels as strings, while their setters accept
 * only EnumOption instances and ignore anything else.
 */
using ConfigurationEditor.DeviceCommunication;
using System.Collections.ObjectModel;

namespace ConfigurationEditor.Infrastructure.Adapters.ViewModels;

public class EnumParameterNode : ParameterBaseNode<EnumParameter, EnumOption>
{
    private EnumOption? _selectedEnumOption;
    private EnumOption? _deviceEnumOption;

    public ObservableCollection<EnumOption> EnumOptions { get; } = new();

    public EnumParameterNode(EnumParameter parameter) : base(parameter)
    {
        // Replaces the empty initializer collection with a copy of the parameter's options.
        EnumOptions = new ObservableCollection<EnumOption>(_parameter.Options);

        if (parameter.PreparedValue != null)
        {
            // Goes through the setter chain, so a prepared value that is not an EnumOption is
            // ignored and a valid one is written back to the parameter.
            PreparedValue = parameter.PreparedValue;
        }
    }

    public EnumOption? SelectedEnumOption
    {
        get => _selectedEnumOption;
        set
        {
            if (SetProperty(ref _selectedEnumOption, value))
            {
                _parameter.SelectedOption = value;
                _parameter.PreparedValue = value;

                OnPropertyChanged(nameof(PreparedValue));
                OnPropertyChanged(nameof(IsPrepared));
                OnPropertyChanged(nameof(ShowDisabledPlaceholder));
                OnPropertyChanged(nameof(ShowSelectHint));
                OnPropertyChanged(nameof(IndicatorBrush));
                OnPropertyChanged(nameof(EnumParameterTextBrush));
                RaiseParameterChanged();
                Parent?.InvalidateIndicators();
            }
        }
    }

    public EnumOption? DeviceEnumOption
    {
        // Until something is assigned here, the parameter's own device option is shown.
        get => _deviceEnumOption ?? _parameter.SelectedDeviceOption;
        set
        {
            if (SetProperty(ref _deviceEnumOption, value))
            {
                _parameter.SelectedDeviceOption = value;

                OnPropertyChanged(nameof(DeviceValue));
            }
        }
    }

    public override object? PreparedValue
    {
        // Returns the label rather than the option, and an empty string when nothing is selected.
        get => SelectedEnumOption?.Label ?? string.Empty;
        set
        {
            if (value is EnumOption option)
                SelectedEnumOption = option;
        }
    }

    public override object? DeviceValue
    {
        get => DeviceEnumOption?.Label ?? string.Empty;
        set
        {
            if (value is EnumOption option)
            {
                DeviceEnumOption = option;
                _parameter.DeviceValue = option;
            }
        }
    }

    public override object? DefaultValue => _parameter.DefaultOption?.Label ?? string.Empty;
}
