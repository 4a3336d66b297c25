namespace ConfigurationEditor.Messages;

/// <summary>
/// Карта тегов устройства: строка на параметр — адрес Modbus, размер в байтах и имя.
/// </summary>
public record TagMap(string Content);
