using MessageBus;

namespace ConfigurationEditor.Messages.Queries;

/// <summary>
/// Запрос карты тегов устройства CorrelationId.
/// </summary>
public class GetTagMapQuery : BusMessage;

public record GetTagMapResponse(TagMap TagMap);
