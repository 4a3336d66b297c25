using ConfigurationEditor.DeviceCommunication;

namespace ConfigurationEditor.Infrastructure.Adapters.ViewModels;

/// <summary>
/// Uses bool? so that null can mean "no value".
/// </summary>
public class BoolParameterNode : ParameterBaseNode<BoolParameter, bool?>
{

   public BoolParameterNode(BoolParameter parameter) : base(parameter)
   {
   }

   /// <summary>
   /// Gets or sets the prepared value for this parameter node, representing a user-defined or
   /// system-calculated value.
   /// </summary>
   /// <remarks>The prepared value may differ from the actual device value until explicitly updated or
   /// committed.  Changing this property updates the indicator brush and marks the node as prepared when a value is
   /// set.  The value is converted to a nullable Boolean if necessary, and associated notifications are raised to
   /// reflect changes in prepared and indicator states.</remarks>
   public override object PreparedValue
   {
      get => _preparedValue;
      set
      {
         // Null clears the value. Anything else goes through Convert.ToBoolean: "true"/"false" in
         // any case, or nonzero numbers as true. Other strings throw.
         _preparedValue = value == null ? null : Convert.ToBoolean(value);

         _parameter.PreparedValue = value;

         OnPropertyChanged(nameof(PreparedValue));
         OnPropertyChanged(nameof(IndicatorBrush));
         OnPropertyChanged(nameof(IsPrepared));
         OnPropertyChanged(nameof(ShowDisabledPlaceholder));
         OnPropertyChanged(nameof(ShowSelectHint));
         OnPropertyChanged(nameof(EnumParameterTextBrush));
         RaiseParameterChanged();
         // The parent recomputes its indicators from its children's prepared state. It is null for
         // a top-level node.
         Parent?.InvalidateIndicators();
      }
   }

   /// <summary>
   /// Gets or sets the value as reported by the device.
   /// </summary>
   public override object? DeviceValue
   {
      // Falls back to the parameter's own device value while this node holds none.
      get => _deviceValue ?? _parameter?.DeviceValue;
      set
      {
         _deviceValue = value == null ? null : Convert.ToBoolean(value);
         _parameter.DeviceValue = value;
         OnPropertyChanged(nameof(DeviceValue));
      }
   }
}
