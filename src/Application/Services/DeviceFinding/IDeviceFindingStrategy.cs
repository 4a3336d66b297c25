namespace ConfigurationEditor.Application.Services.DeviceFinding;

/// <summary>
/// Способ поиска устройств. Найденные устройства приходят по одному, пока поиск идёт;
/// отменённый поиск завершается OperationCanceledException.
/// </summary>
public interface IDeviceFindingStrategy
{
    IAsyncEnumerable<FoundDevice> SearchAsync(CancellationToken ct);
}
