using System.Text.Json;
using System.Text.Json.Serialization;

namespace ConfigurationEditor.DeviceCommunication;

/// <summary>
/// Параметр устройства. Значения хранятся так, как их ждут узлы дерева: строкой, у логических
/// параметров bool, у перечислений EnumOption.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "kind")]
[JsonDerivedType(typeof(UnsignedParameter), "unsigned")]
[JsonDerivedType(typeof(SignedParameter), "signed")]
[JsonDerivedType(typeof(FloatParameter), "float")]
[JsonDerivedType(typeof(FloatFixPointParameter), "fixPoint")]
[JsonDerivedType(typeof(DateTimeParameter), "dateTime")]
[JsonDerivedType(typeof(DateParameter), "date")]
[JsonDerivedType(typeof(TimeParameter), "time")]
[JsonDerivedType(typeof(BoolParameter), "bool")]
[JsonDerivedType(typeof(StringParameter), "string")]
[JsonDerivedType(typeof(StreamParameter), "stream")]
[JsonDerivedType(typeof(IpAddressParameter), "ipAddress")]
[JsonDerivedType(typeof(EnumParameter), "enum")]
public abstract class Parameter
{
    public string Name { get; set; } = string.Empty;

    public AccessRights AccessRights { get; set; } = AccessRights.Read;

    public ModbusInfo ModbusInfo { get; set; } = new();

    public string? Suffix { get; set; }

    /// <summary>
    /// Желаемое представление значения, например hex или битовая маска.
    /// </summary>
    public string? DesiredView { get; set; }

    [JsonConverter(typeof(ParameterValueConverter))]
    public object? DeviceValue { get; set; }

    [JsonConverter(typeof(ParameterValueConverter))]
    public object? PreparedValue { get; set; }

    [JsonConverter(typeof(ParameterValueConverter))]
    public object? DefaultValue { get; set; }
}

/// <summary>
/// Параметр с диапазоном допустимых значений.
/// </summary>
public abstract class RangedParameter : Parameter
{
    public string? MinValue { get; set; }

    public string? MaxValue { get; set; }
}

public class UnsignedParameter : RangedParameter;

public class SignedParameter : RangedParameter;

public class FloatParameter : RangedParameter;

public class FloatFixPointParameter : RangedParameter
{
    /// <summary>
    /// Число знаков после точки.
    /// </summary>
    public int FixPointPosition { get; set; }
}

public class DateTimeParameter : RangedParameter;

public class DateParameter : RangedParameter;

public class TimeParameter : RangedParameter;

public class BoolParameter : Parameter;

public class StringParameter : Parameter;

public class StreamParameter : Parameter;

public class IpAddressParameter : Parameter;

/// <summary>
/// Параметр-перечисление: значения параметра — варианты из Options.
/// </summary>
public class EnumParameter : Parameter
{
    public List<EnumOption> Options { get; set; } = [];

    [JsonIgnore]
    public EnumOption? SelectedOption
    {
        get => PreparedValue as EnumOption;
        set => PreparedValue = value;
    }

    [JsonIgnore]
    public EnumOption? SelectedDeviceOption
    {
        get => DeviceValue as EnumOption;
        set => DeviceValue = value;
    }

    [JsonIgnore]
    public EnumOption? DefaultOption => DefaultValue as EnumOption;
}

/// <summary>
/// Вариант перечисления; варианты с одной подписью и значением равны.
/// </summary>
public record EnumOption(string Label, long Value);

/// <summary>
/// Читает и пишет значение параметра: строку, bool или вариант перечисления.
/// </summary>
internal sealed class ParameterValueConverter : JsonConverter<object?>
{
    public override bool HandleNull => true;

    public override object? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) => reader.TokenType switch
    {
        JsonTokenType.Null => null,
        JsonTokenType.True => true,
        JsonTokenType.False => false,
        JsonTokenType.StartObject => JsonSerializer.Deserialize<EnumOption>(ref reader, options),
        JsonTokenType.Number => System.Text.Encoding.UTF8.GetString(reader.ValueSpan),
        _ => reader.GetString()
    };

    public override void Write(Utf8JsonWriter writer, object? value, JsonSerializerOptions options)
    {
        switch (value)
        {
            case null: writer.WriteNullValue(); break;
            case bool b: writer.WriteBooleanValue(b); break;
            case EnumOption option: JsonSerializer.Serialize(writer, option, options); break;
            default: writer.WriteStringValue(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)); break;
        }
    }
}
