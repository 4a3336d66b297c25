namespace ConfigurationEditor.Application.Domain;

/// <summary>
/// Состояние связи с подключённым устройством.
/// </summary>
public enum DeviceOnlineStatus
{
    Offline,

    /// <summary>
    /// Устройство ответило, проверка связи ещё не завершена.
    /// </summary>
    Online,

    /// <summary>
    /// Устройство отвечает и готово к операциям.
    /// </summary>
    Connected,
    Ready = Connected,

    /// <summary>
    /// Устройство обновляет свою конфигурацию.
    /// </summary>
    Updating
}
