namespace ConfigurationEditor.Application.Domain;

/// <summary>
/// Подготовленные к записи значения устройства: нет их, все верны или среди них есть неверные.
/// </summary>
public enum PreparedValuesState
{
    None,
    AllValid,
    WithInvalid
}
