using Avalonia.Controls;
using Avalonia.Controls.Templates;
using ConfigurationEditor.Infrastructure.Adapters.ViewModels;

namespace ConfigurationEditor.Infrastructure.Details.Templates;

/// <summary>
/// Шаблон ячейки диапазона или заводского значения: у каталога — свой, у параметра — текстовый.
/// </summary>
public class RangeTemplateSelector : IDataTemplate
{
    public IDataTemplate? CatalogueTemplate { get; set; }
    public IDataTemplate? TextTemplate { get; set; }

    public bool Match(object? data) => data is ParameterNode;

    public Control? Build(object? param) => (param is CatalogueNode ? CatalogueTemplate : TextTemplate)?.Build(param);
}
