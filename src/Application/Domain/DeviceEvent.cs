namespace ConfigurationEditor.Application.Domain;

/// <summary>
/// Событие подключённого устройства проекта. Где вкладка параметров и настройка подключения
/// называют один момент по-разному, у значения два имени.
/// </summary>
public enum DeviceEvent
{
    /// <summary>
    /// Устройство снова отвечает: связь с ним открыта.
    /// </summary>
    DeviceOnline,
    StreamOpened = DeviceOnline,

    /// <summary>
    /// Подключённое устройство перестало отвечать.
    /// </summary>
    DeviceOffline,
    ErrorOccured = DeviceOffline,

    /// <summary>
    /// Подключение к устройству завершено.
    /// </summary>
    Disconnected,

    /// <summary>
    /// Устройство ответило на проверку связи и готово к операциям.
    /// </summary>
    PingSuccess,

    /// <summary>
    /// Значения устройства записаны или прочитаны; данные события — значения устройства.
    /// </summary>
    WriteSuccess,

    /// <summary>
    /// Пришли измерения опроса; данные события — измеренные значения.
    /// </summary>
    MeasurementsReceived,

    RebootStarted,
    Rebooting = RebootStarted,
    RebootCompleted,

    ConfigurationLoadingStarted,

    /// <summary>
    /// Конфигурация загружена с устройства; данные события — загруженные параметры.
    /// </summary>
    ConfigurationLoadingCompleted,
    ReadConfiguration = ConfigurationLoadingCompleted,
    ConfigurationLoadingFailed,

    /// <summary>
    /// Сведения об устройстве в проекте изменились.
    /// </summary>
    Updated,
    DeviceReady,
    FilteringDone
}
