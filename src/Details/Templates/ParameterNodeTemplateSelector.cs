using Avalonia.Controls;
using Avalonia.Controls.Templates;
using ConfigurationEditor.Infrastructure.Adapters.ViewModels;

namespace ConfigurationEditor.Infrastructure.Details.Templates;

/// <summary>
/// Шаблон ячейки по виду узла: каталог, дата и время, дата, время, перечисление, логическое значение,
/// битовая маска или текст.
/// </summary>
public class ParameterNodeTemplateSelector : IDataTemplate
{
    /// <summary>
    /// Значение DesiredView беззнакового параметра, показываемого битовой маской.
    /// </summary>
    public const string BitmaskView = "Bitmask";

    public IDataTemplate? CatalogueTemplate { get; set; }
    public IDataTemplate? DateTimeTemplate { get; set; }
    public IDataTemplate? TextTemplate { get; set; }
    public IDataTemplate? EnumTemplate { get; set; }
    public IDataTemplate? DateTemplate { get; set; }
    public IDataTemplate? TimeTemplate { get; set; }
    public IDataTemplate? BoolTemplate { get; set; }
    public IDataTemplate? BitmaskTemplate { get; set; }

    public bool Match(object? data) => data is ParameterNode;

    public Control? Build(object? param) => (param switch
    {
        CatalogueNode => CatalogueTemplate,
        DateTimeParameterNode => DateTimeTemplate,
        DateParameterNode => DateTemplate,
        TimeParameterNode => TimeTemplate,
        EnumParameterNode => EnumTemplate,
        BoolParameterNode => BoolTemplate,
        UnsignedParameterNode { DesiredView: BitmaskView } => BitmaskTemplate,
        _ => TextTemplate
    })?.Build(param);
}
