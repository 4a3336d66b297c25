namespace ConfigurationEditor.Messages.CommandResults;

/// <summary>
/// Итог команды шины.
/// </summary>
public abstract class CommandResult
{
    public Guid CorrelationId { get; init; }

    public bool IsFailure { get; init; }
}

public class AddNewDeviceResult : CommandResult
{
    public string DeviceName { get; init; } = string.Empty;

    public string FactoryName { get; init; } = string.Empty;
}

public class OpenDeviceFromFileResult : CommandResult
{
    public string DeviceName { get; init; } = string.Empty;

    public string FactoryName { get; init; } = string.Empty;
}

public class ResetResult : CommandResult;

public class SaveDeviceResult : CommandResult;

public class RemoveDeviceResult : CommandResult;

public class RollbackChangesResult : CommandResult;
