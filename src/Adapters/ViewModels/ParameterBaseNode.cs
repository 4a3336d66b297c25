/*
 * Base for tree nodes wrapping one device parameter, keeping typed copies of its device and
 * prepared values next to the raw ones on the parameter. Setters store the typed value, or the
 * type's default when the incoming object is not a TValue, and write the raw object through to the
 * parameter. The prepared setter also refreshes display properties and the parent's indicators.
 */
using Avalonia.Media;
using ConfigurationEditor.DeviceCommunication;

namespace ConfigurationEditor.Infrastructure.Adapters.ViewModels;

public abstract class ParameterBaseNode<TParameter, TValue> : ParameterNode
   where TParameter : Parameter
{
   protected readonly TParameter _parameter;

   protected TValue? _preparedValue;
   protected TValue? _deviceValue;

   public override IBrush RowBackground
   {
      get => _parameterBackgroundBrush;
   }

   protected ParameterBaseNode(TParameter parameter)
   {
      _parameter = parameter;
      // A direct cast rather than the type test the setter uses, so a device value of another type
      // throws here.
      _deviceValue = (TValue?) _parameter.DeviceValue;

      Name = parameter.Name;
      AccessRights = parameter.AccessRights;

      // An empty string is skipped and the prepared value stays at its default; any other value
      // goes through the virtual setter, so a subclass override runs during construction.
      if (parameter.PreparedValue is not null)
      {
         if (parameter.PreparedValue is string sValue)
         {
            if (!string.IsNullOrEmpty(sValue))
            {
               PreparedValue = sValue;
            }
         }
         else
         {
            PreparedValue = parameter.PreparedValue;
         }
      }
   }


   public override Parameter Parameter
   {
      get => _parameter;
   }

   public override object? DeviceValue
   {
      get => _deviceValue;
      set
      {
         if (value is TValue tValue)
         {
            _deviceValue = tValue;
         }
         else
         {
            _deviceValue = default(TValue);
         }

         _parameter.DeviceValue = value;
         OnPropertyChanged(nameof(DeviceValue));
      }
   }

   public override object? PreparedValue
   {
      get => _preparedValue;
      set
      {
         if (value is TValue tValue)
         {
            _preparedValue = tValue;
         }
         else
         {
            // For example, with TValue as string, an int leaves _preparedValue null while the
            // parameter still receives the int.
            _preparedValue = default(TValue);
         }

         _parameter.PreparedValue = value;

         OnPropertyChanged(nameof(PreparedValue));
         OnPropertyChanged(nameof(IndicatorBrush));
         OnPropertyChanged(nameof(IsPrepared));
         OnPropertyChanged(nameof(ShowDisabledPlaceholder));
         OnPropertyChanged(nameof(ShowSelectHint));
         OnPropertyChanged(nameof(CellValidColor));
         RaiseParameterChanged();
         Parent?.InvalidateIndicators();
      }
   }

   public override object? DefaultValue
   {
      get => _parameter.DefaultValue;
   }

   public override string Range
   {
      get => string.Empty;
   }

   public override string Suffix => _parameter.Suffix ?? string.Empty;

   public override bool IsValid()
   {
      return true;
   }

   /// <summary>
   /// Both bounds null give an empty string; otherwise 0 and 10 give "0..10", and a null min with
   /// 10 gives "..10".
   /// </summary>
   protected virtual string FormatRange(object? min, object? max)
   {
      if (min is null && max is null)
      {
         return string.Empty;
      }
      return $"{min}..{max}";
   }
}
