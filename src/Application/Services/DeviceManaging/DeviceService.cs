/*
 * The constructor starts a background ping loop that runs until Dispose cancels the lifetime
 * token. A single-slot semaphore makes operations, pings and measurement reads take turns on the
 * device. Operations queue for it in RunAsync, polling waits for it, and ping skips its turn while
 * the lock is busy. Status changes and data go out through the raise callback, often from
 * background tasks. _scheduled counts the queued and running operations of each type.
 */
using System.Collections.Concurrent;
using ConfigurationEditor.Application.Domain;
using ConfigurationEditor.Application.Services.DeviceOperations;
using ConfigurationEditor.DeviceCommunication;

namespace ConfigurationEditor.Application.Services.DeviceManaging;

/// <summary>
/// Связь с устройством по его адресу: пока служба работает, она проверяет, отвечает ли устройство,
/// по запросу опрашивает его измерения и выполняет операции по одной, в порядке очереди.
/// </summary>
public sealed class DeviceService : IDeviceService, IDisposable
{
    /// <summary>
    /// An idle device is pinged once a second; after a reboot it is pinged every quarter interval,
    /// that is every 250 ms.
    /// </summary>
    private static readonly TimeSpan PingInterval = TimeSpan.FromSeconds(1);
    private static readonly TimeSpan PollingInterval = TimeSpan.FromSeconds(1);

    private readonly Guid _componentUId;
    private readonly ConnectionType _connectionType;
    private readonly string _address;
    private readonly IDeviceGateway _gateway;
    private readonly Action<Guid, DeviceEvent, DeviceParameters?> _raise;
    private readonly SemaphoreSlim _operationLock = new(1, 1);
    /// <summary>
    /// Raised when RunAsync is entered and lowered when it leaves, so it counts both waiting and
    /// running operations.
    /// </summary>
    private readonly ConcurrentDictionary<DeviceOperationType, int> _scheduled = new();
    private readonly CancellationTokenSource _lifetime = new();
    /// <summary>
    /// Set only while an operation holds the lock, and null otherwise.
    /// </summary>
    private CancellationTokenSource? _currentOperation;
    /// <summary>
    /// Linked to the lifetime token, so Dispose stops polling as well.
    /// </summary>
    private CancellationTokenSource? _polling;

    public DeviceService(Guid componentUId, ConnectionType connectionType, string address, IDeviceGateway gateway,
        Action<Guid, DeviceEvent, DeviceParameters?> raise)
    {
        (_componentUId, _connectionType, _address, _gateway, _raise) = (componentUId, connectionType, address, gateway, raise);
        // Started without being awaited; the loop ends when the lifetime token is cancelled.
        _ = PingAsync(_lifetime.Token);
    }

    public DeviceOnlineStatus OnlineStatus { get; private set; } = DeviceOnlineStatus.Offline;

    public bool PingActive => !_lifetime.IsCancellationRequested;

    public bool IsOperationScheduled(DeviceOperationType operationType) => _scheduled.GetValueOrDefault(operationType) > 0;

    /// <summary>
    /// Конфигурация устройства с текущими значениями.
    /// </summary>
    public async Task<(OperationResult Result, DeviceParameters? Data)> ReadConfigurationAsync(DeviceOperationType operationType,
        CancellationToken ct)
    {
        DeviceParameters? data = null;
        // Success needs the gateway to return non-null data; the lambda stores that data for the
        // result.
        var result = await RunAsync(operationType, async token =>
            (data = await _gateway.ReadConfigurationAsync(_connectionType, _address, token)) is not null, ct);
        return (result, data);
    }

    /// <summary>
    /// Записывает подготовленные значения и возвращает значения этих параметров, прочитанные после записи.
    /// </summary>
    public async Task<(OperationResult Result, DeviceParameters? Data)> WriteAsync(IReadOnlyList<Parameter> parameters,
        CancellationToken ct)
    {
        DeviceParameters? data = null;
        // The read-back runs only when the write returned true; success needs both the write and a
        // non-null read.
        var result = await RunAsync(DeviceOperationType.Write, async token =>
            await _gateway.WriteValuesAsync(_connectionType, _address, parameters, token)
            && (data = await _gateway.ReadConfigurationAsync(_connectionType, _address, token)) is not null, ct);
        return (result, data);
    }

    /// <summary>
    /// Перезагружает устройство и ждёт, пока оно снова ответит.
    /// </summary>
    public Task<OperationResult> RebootAsync(CancellationToken ct) => RunAsync(DeviceOperationType.Reboot, async token =>
    {
        // Raised only after the lock is taken, so a queued reboot raises nothing until its turn.
        _raise(_componentUId, DeviceEvent.RebootStarted, null);
        if (!await _gateway.RebootAsync(_connectionType, _address, token))
            return false;

        // Set directly, without a DeviceOffline event, so that SetAnswering raises DeviceOnline
        // and PingSuccess after the reboot.
        OnlineStatus = DeviceOnlineStatus.Offline;
        // Waits with no time limit; only cancellation of the token ends the wait early.
        while (!await _gateway.PingAsync(_connectionType, _address, token))
            await Task.Delay(PingInterval / 4, token);

        _raise(_componentUId, DeviceEvent.RebootCompleted, null);
        SetAnswering(true);
        return true;
    }, ct);

    public void CancelCurrentOperation() => _currentOperation?.Cancel();

    public void StartPolling()
    {
        // Stops any earlier loop first, so at most one polling loop is active.
        StopPolling();
        _polling = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
        _ = PollAsync(_polling.Token);
    }

    public void StopPolling() => _polling?.Cancel();

    public void Dispose()
    {
        // Cancelling the lifetime token stops pinging and polling and cancels the running and
        // queued operations through their linked tokens. The status changes to offline without an
        // event.
        _lifetime.Cancel();
        OnlineStatus = DeviceOnlineStatus.Offline;
    }

    /// <summary>
    /// Выполняет операцию после начатых раньше. Отменяется токеном, CancelCurrentOperation или
    /// завершением службы; неудача — false или ответ null.
    /// </summary>
    private async Task<OperationResult> RunAsync(DeviceOperationType operationType, Func<CancellationToken, Task<bool>> operation,
        CancellationToken ct)
    {
        // Counted before waiting, so IsOperationScheduled is true for an operation while it is
        // still in the queue.
        _scheduled.AddOrUpdate(operationType, 1, (_, count) => count + 1);
        // The operation is cancelled by the caller's token or by the end of the service.
        using var cancel = CancellationTokenSource.CreateLinkedTokenSource(ct, _lifetime.Token);
        try
        {
            // If cancellation comes while waiting, the lock was never taken and the inner finally
            // does not run.
            await _operationLock.WaitAsync(cancel.Token);
            try
            {
                // Set only after the lock is taken, so CancelCurrentOperation reaches the running
                // operation and never a queued one.
                _currentOperation = cancel;
                return await operation(cancel.Token) ? OperationResult.Success : OperationResult.Failed;
            }
            finally
            {
                _currentOperation = null;
                _operationLock.Release();
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation while waiting or during the operation becomes Cancelled; any other
            // exception reaches the caller.
            return OperationResult.Cancelled;
        }
        finally
        {
            // Runs on every outcome, so the count always goes back down.
            _scheduled.AddOrUpdate(operationType, 0, (_, count) => count - 1);
        }
    }

    /// <summary>
    /// Проверяет связь, когда никакая операция не идёт: операция и так показывает, что устройство отвечает.
    /// </summary>
    private async Task PingAsync(CancellationToken ct)
    {
        try
        {
            while (true)
            {
                // A zero timeout only tries to take the lock. While an operation runs, the ping is
                // skipped, because the operation already shows whether the device answers.
                if (await _operationLock.WaitAsync(0, ct))
                {
                    try
                    {
                        SetAnswering(await _gateway.PingAsync(_connectionType, _address, ct));
                    }
                    finally
                    {
                        _operationLock.Release();
                    }
                }

                // Waits a full interval whether or not the ping ran.
                await Task.Delay(PingInterval, ct);
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    private async Task PollAsync(CancellationToken ct)
    {
        try
        {
            while (true)
            {
                // Polling waits for the lock, so measurements are read only between operations.
                await _operationLock.WaitAsync(ct);
                DeviceParameters? measurements;
                try
                {
                    measurements = await _gateway.ReadMeasurementsAsync(_connectionType, _address, ct);
                }
                finally
                {
                    _operationLock.Release();
                }

                // Null measurements are skipped without any status change.
                if (measurements is not null)
                    _raise(_componentUId, DeviceEvent.MeasurementsReceived, measurements);
                await Task.Delay(PollingInterval, ct);
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>
    /// Устройство ответило — оно снова на связи и готово; перестало отвечать — оно вне связи.
    /// </summary>
    private void SetAnswering(bool answering)
    {
        // Only the transition is reported: DeviceOnline with the Online status, then PingSuccess
        // with Connected. Further successful pings while Connected raise nothing.
        if (answering && OnlineStatus != DeviceOnlineStatus.Connected)
        {
            OnlineStatus = DeviceOnlineStatus.Online;
            _raise(_componentUId, DeviceEvent.DeviceOnline, null);
            OnlineStatus = DeviceOnlineStatus.Connected;
            _raise(_componentUId, DeviceEvent.PingSuccess, null);
        }
        else if (!answering && OnlineStatus != DeviceOnlineStatus.Offline)
        {
            // DeviceOffline is raised only once, when an answering device stops responding.
            OnlineStatus = DeviceOnlineStatus.Offline;
            _raise(_componentUId, DeviceEvent.DeviceOffline, null);
        }
    }
}
