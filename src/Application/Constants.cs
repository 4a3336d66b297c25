namespace ConfigurationEditor.Application;

/// <summary>
/// Имена ресурсов модуля для редактора.
/// </summary>
public static class Constants
{
    /// <summary>
    /// Пространство имён URN документов модуля.
    /// </summary>
    public const string NamespaceIdentifier = "configuration_editor";

    /// <summary>
    /// Ресурс документа с параметрами устройства.
    /// </summary>
    public const string ParameterTreeResourceName = "device_parameters_editor.extension";
}
