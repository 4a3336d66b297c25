namespace ConfigurationEditor.DeviceCommunication;

/// <summary>
/// Алгоритм работы устройства: группа, название, номер и версия.
/// </summary>
public class Algorithm
{
    public string Group { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public string Number { get; set; } = string.Empty;

    public string Version { get; set; } = string.Empty;

    /// <summary>
    /// Алгоритм известен, если заданы его группа и название.
    /// </summary>
    public bool IsValid => !string.IsNullOrEmpty(Group) && !string.IsNullOrEmpty(Name);
}
