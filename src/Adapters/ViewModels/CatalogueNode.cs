/*
 * Presents a parameter catalogue as an expandable tree node whose subcatalogues and parameters are
 * built lazily on first access to Children. Two lists are kept: the full child list captured at
 * load, and the visible list that search filtering rewrites in place and ClearSearchFilter
 * restores. Collapsing a node cascades down through all its subcatalogues, so filtering uses a
 * direct field write to expand a node without undoing its children's expansion.
 */
using Avalonia.Media;
using Avalonia;
using ConfigurationEditor.DeviceCommunication;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ConfigurationEditor.Infrastructure.Adapters.ViewModels;

public class CatalogueNode : ParameterNode
{
    private readonly ParameterCatalogue _catalogue;
    /// <summary>
    /// Visible children, which filtering shrinks in place; _allChildren is the full list copied
    /// once after loading and never modified later, so a filter can always be undone.
    /// </summary>
    private ObservableCollection<ParameterNode>? _children;
    private List<ParameterNode>? _allChildren;

    public override IBrush RowBackground => _catalogueBackgroundBrush;

    public override Thickness CellBorderThickness => new Thickness(0);

    public CatalogueNode(ParameterCatalogue catalogue)
    {
        _catalogue = catalogue;
        Name = catalogue.Name;

        AccessRights = catalogue.AccessRights;
    }

    public override ObservableCollection<ParameterNode> Children
    {
        get
        {
            // First access builds the list; ApplySearchFilter reads this getter so that
            // _allChildren is set before it dereferences it.
            if (_children == null)
            {
                _children = new();
                LoadChildren();
                _allChildren = _children.ToList();
            }
            return _children;
        }
    }

    /// <summary>
    /// AllChildren loads the children on first use. A catalogue child counts only if it is
    /// expandable itself, so empty catalogue chains show no expander.
    /// </summary>
    public override bool IsExpandable => AllChildren.Any(c => c is not CatalogueNode || c.IsExpandable);

    public override bool IsExpanded
    {
        get => base.IsExpanded;
        set
        {
            // The cascade runs only on a true-to-false change, and it walks the full list so
            // hidden subcatalogues are collapsed too.
            if (!value && base.IsExpanded)
            {
                CollapseChildrenRecursively();
            }

            base.IsExpanded = value;
        }
    }

    private void CollapseChildrenRecursively()
    {
        // If the children were never loaded, no subcatalogue can be expanded.
        if (_allChildren == null) return;
        foreach (var child in _allChildren)
        {
            if (child is CatalogueNode c)
                c.IsExpanded = false;
        }
    }

    // Установка IsExpanded без прохода по поддереву
    public void SetIsExpandedDirectly(bool value) => _isExpanded = value;

    public IReadOnlyList<ParameterNode> AllChildren => (IReadOnlyList<ParameterNode>?)_allChildren ?? Children;

    private void LoadChildren()
    {
        if (_catalogue.Children != null)
        {
            // Subcatalogues come before parameters, each group in source order; items with
            // Unavailable access are skipped entirely.
            foreach (var child in _catalogue.Children.Where(g => g.AccessRights != AccessRights.Unavailable))
            {
                var subNode = new CatalogueNode(child);
                subNode.Parent = this;
                _children!.Add(subNode);
            }
        }

        if (_catalogue.Parameters != null)
        {
            foreach (var param in _catalogue.Parameters.Where(p => p.AccessRights != AccessRights.Unavailable))
            {
                var paramNode = CreateParameterNode(param);
                paramNode.Parent = this;
                _children!.Add(paramNode);
            }
        }
    }

    public override IBrush? IndicatorBrush => null;

    /// <summary>
    /// A parameter type without an arm throws, which makes the first Children access of the
    /// enclosing catalogue fail.
    /// </summary>
    private static ParameterNode CreateParameterNode(Parameter parameter) => parameter switch
    {
        FloatFixPointParameter p => new FloatFixPointParameterNode(p),
        IpAddressParameter p => new IpAddressParameterNode(p),
        DateTimeParameter p => new DateTimeParameterNode(p),
        StringParameter p => new StringParameterNode(p),
        StreamParameter p => new StreamParameterNode(p),
        UnsignedParameter p => new UnsignedParameterNode(p),
        SignedParameter p => new SignedParameterNode(p),
        FloatParameter p => new FloatParameterNode(p),
        EnumParameter p => new EnumParameterNode(p),
        DateParameter p => new DateParameterNode(p),
        TimeParameter p => new TimeParameterNode(p),
        BoolParameter p => new BoolParameterNode(p),
        _ => throw new NotSupportedException($"Параметр {parameter.GetType().Name} не поддерживается")
    };

    // Для каталогов PreparedValue и DeviceValue не используются
    public override object? PreparedValue
    {
        get => null;
        set { }
    }

    public override object? DeviceValue
    {
        get => null;
        set { }
    }

    public override object? DefaultValue => null;
    public override string Range => string.Empty;

    // Фильтрация дерева: возвращает true, если узел или любой его потомок совпал с searchText
    public bool ApplySearchFilter(string searchText)
    {
        _ = Children;

        var filtered = new List<ParameterNode>();

        foreach (var child in _allChildren!)
        {
            if (child is CatalogueNode catalogueChild)
            {
                // A subcatalogue is kept only when its own recursive filter found a matching leaf;
                // its name alone is not tested.
                if (catalogueChild.ApplySearchFilter(searchText))
                    filtered.Add(child);
            }
            else
            {
                // Leaves match on a case-insensitive substring of the name: for search "volt",
                // "Voltage" matches and "Current" does not, and an unnamed leaf never matches.
                bool match = !string.IsNullOrEmpty(child.Name)
                    && child.Name.Contains(searchText, System.StringComparison.OrdinalIgnoreCase);
                child.SearchText = match ? searchText : string.Empty;
                if (match) filtered.Add(child);
            }
        }

        bool hasMatches = filtered.Count > 0;
        SearchText = hasMatches ? searchText : string.Empty;

        // Заполняем прямые дочерние узлы в порядке из полного списка, без полной подмены ссылок
        _children!.Clear();
        foreach (var n in filtered)
            _children.Add(n);

        // Writing the field to false first means the following setter call starts from collapsed
        // and skips the collapse cascade, so subcatalogues just expanded by their own recursive
        // filtering stay open.
        if (hasMatches)
        {
            // Снимаем IsExpanded мимо каскада, чтобы не свернуть раскрытые дочерние узлы
            SetIsExpandedDirectly(false);
            IsExpanded = true;
        }
        else
        {
            // Going through the setter, this collapses the whole subtree if the node was expanded.
            IsExpanded = false;
        }

        return hasMatches;
    }

    // Сбрасывает фильтр рекурсивно, восстанавливая состояние раскрытия из snapshot
    public void ClearSearchFilter(HashSet<CatalogueNode>? expandedBefore = null)
    {
        // A catalogue that was never loaded was never filtered, so there is nothing to restore.
        if (_allChildren == null) return;

        _children!.Clear();
        foreach (var child in _allChildren)
        {
            if (child is CatalogueNode c)
                c.ClearSearchFilter(expandedBefore);
            else
                child.SearchText = string.Empty;
            _children.Add(child);
        }

        SearchText = string.Empty;
        // Children are restored before this assignment, so if this node was expanded and is absent
        // from the snapshot, the cascade collapses its subcatalogues even when they are in it; a
        // null snapshot collapses everything.
        IsExpanded = expandedBefore?.Contains(this) ?? false;
    }
}
