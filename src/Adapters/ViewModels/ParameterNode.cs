/*
 * Defines the abstract view model behind one row of the parameter tree in an Avalonia editor. Each
 * node holds its name, access rights, and device, prepared and default values. From these it
 * derives the brushes, watermark, visibility flags and error tooltip that the row binds to.
 * Validation runs through the virtual IsValid, which drives the cell color and the row indicator.
 * Summed over the children, it also drives the expander indicator of every ancestor. Search
 * highlighting turns the name into a list of text runs, which is cached until the search text
 * changes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Layout;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using ConfigurationEditor.Application.Properties;
using ConfigurationEditor.DeviceCommunication;
using ConfigurationEditor.Infrastructure.Adapters.Extensions;
using ConfigurationEditor.Infrastructure.Properties;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace ConfigurationEditor.Infrastructure.Adapters.ViewModels
{
    public abstract class ParameterNode : ObservableObject
    {
        #region Fields

        protected bool _isExpanded;
        protected string _errorMessage;

        private InlineCollection _highlightedNameInlines;
        /// <summary>
        /// Children returns this empty collection for nodes that don't override it, so Children is
        /// never null for them and HasAnyChild is false.
        /// </summary>
        private readonly ObservableCollection<ParameterNode> _emptyChildren = [];
        private string _searchText = string.Empty;

        /// <summary>
        /// These fixed theme colors are shared by all nodes, and the row, text and indicator
        /// properties below choose among them.
        /// </summary>
        protected static readonly IBrush _parameterBackgroundBrush = new SolidColorBrush(Color.Parse("#26282C"));
        protected static readonly IBrush _catalogueBackgroundBrush = new SolidColorBrush(Color.Parse("#2E3136"));
        protected static readonly IBrush _errorBackgroundBrush = new SolidColorBrush(Color.Parse("#410C1C"));
        protected static readonly IBrush _disabledParameterTextColor = new SolidColorBrush(Color.Parse("#585E6C"));
        protected static readonly IBrush _enabledParameterTextColor = new SolidColorBrush(Color.Parse("#C7C9CE"));
        private static readonly IBrush _validIndicatorBrush = new SolidColorBrush(Color.Parse("#5684DD"));
        private static readonly IBrush _invalidIndicatorBrush = new SolidColorBrush(Color.Parse("#EE5580"));

        private static readonly IBrush _highlightBrush = new SolidColorBrush(Color.Parse("#1E4898"));

        #endregion


        #region Properties & Indexes

        public string Name { get; init; }
        public AccessRights AccessRights { get; init; }
        public abstract object DeviceValue { get; set; }
        public abstract object PreparedValue { get; set; }
        public abstract object DefaultValue { get; }
        public virtual ObservableCollection<ParameterNode> Children => _emptyChildren;
        public bool HasAnyChild => Children.Count > 0;
        public CatalogueNode Parent { get; internal set; }

        public abstract string Range { get; }
        public virtual Parameter Parameter => null;

        public virtual bool IsValid() => true;
        #endregion



        #region Setter & Getter
        /// <summary>
        /// A string counts as prepared only when it is non-empty, so an emptied text box leaves the
        /// node unprepared, just as a null value does.
        /// </summary>
        public virtual bool IsPrepared => PreparedValue is string s ? !string.IsNullOrEmpty(s) : PreparedValue != null;

        /// <summary>
        /// A read-only row with nothing prepared shows a placeholder, and a writable one shows a
        /// selection hint instead; the two can never both be true because they need opposite
        /// IsEditable values.
        /// </summary>
        public bool ShowDisabledPlaceholder => !IsEditable && !IsPrepared;
        public bool ShowSelectHint => IsEditable && !IsPrepared;
        public virtual string Suffix => string.Empty;

        public async Task ClearPreparedValue()
        {
            PreparedValue = null;
            // Enum nodes also drop their selected option, so the shown selection doesn't keep the
            // cleared value.
            if (this is EnumParameterNode enumParamNode) enumParamNode.SelectedEnumOption = null;
        }
        #endregion



        #region Events
        public event Action<ParameterNode> ParameterChanged;
        /// <summary>
        /// The node passes itself as the argument, so one handler can serve many nodes.
        /// </summary>
        protected void RaiseParameterChanged() => ParameterChanged?.Invoke(this);
        #endregion



        #region Avalonia Properties

        public virtual IBrush RowBackground => _catalogueBackgroundBrush;
        /// <summary>
        /// IsValid runs on every read; an invalid cell gets the error background, and any other
        /// cell stays transparent.
        /// </summary>
        public IBrush CellValidColor => !IsValid() ? _errorBackgroundBrush : Brushes.Transparent;
        public virtual IBrush EnumParameterTextBrush => ShowSelectHint ? _disabledParameterTextColor : _enabledParameterTextColor;
        public virtual Thickness CellBorderThickness => new(0, 0, 1, 0);

        public virtual bool IsExpanded { get => _isExpanded; set => SetProperty(ref _isExpanded, value); }
        public virtual bool IsExpandable => false;

        /// <summary>
        /// Only Write rights make a node editable. NoAccess hides the node, and any other right
        /// leaves it visible but read-only.
        /// </summary>
        public bool IsEditable => AccessRights == AccessRights.Write;
        public string InputWatermark => IsEditable ? Resources.EnterPreparedValueWatermark : Resources.ReadOnlyValueWatermark;
        public bool IsVisible => AccessRights != AccessRights.NoAccess;
        #endregion



        #region ExpanderIndicators
        /// <summary>
        /// Both checks walk the whole subtree recursively: a child counts when it qualifies itself
        /// or when any of its own descendants do.
        /// </summary>
        public bool HasAnyPreparedDescendant => Children.Any(c => c.IsPrepared || c.HasAnyPreparedDescendant);
        /// <summary>
        /// An unprepared child never makes its ancestors invalid, even when its own IsValid would
        /// return false.
        /// </summary>
        public bool HasInvalidDescendant => Children.Any(c => c.IsPrepared && !c.IsValid() || c.HasInvalidDescendant);

        public IBrush ExpanderIndicatorBrush
        {
            get
            {
                // With no prepared descendant there is no indicator at all; otherwise the invalid
                // brush wins as soon as any prepared descendant fails.
                if (!HasAnyPreparedDescendant) return null;
                return HasInvalidDescendant ? _invalidIndicatorBrush : _validIndicatorBrush;
            }
        }

        public virtual IBrush IndicatorBrush
        {
            get
            {
                if (IsPrepared) return !IsValid() ? _invalidIndicatorBrush : _validIndicatorBrush;
                return null;
            }
        }

        /// <summary>
        /// Change notifications are raised for the three expander properties here and then on each
        /// ancestor through Parent, because a change in one node alters the aggregates of every
        /// node above it. The walk stops at a node whose Parent is null.
        /// </summary>
        internal void InvalidateIndicators()
        {
            OnPropertyChanged(nameof(HasAnyPreparedDescendant));
            OnPropertyChanged(nameof(HasInvalidDescendant));
            OnPropertyChanged(nameof(ExpanderIndicatorBrush));
            Parent?.InvalidateIndicators();
        }
        #endregion



        #region Tooltips
        /// <summary>
        /// When there is no message this returns null, so no tooltip appears; subclasses can change
        /// the text by overriding ErrorMessage.
        /// </summary>
        public object ErrorToolTip => string.IsNullOrEmpty(ErrorMessage) ? null : ToolTipExtensions.CreateErrorToolTip(ErrorMessage, null, null, null, VerticalAlignment.Center);
        public virtual string ErrorMessage => IsValid() ? null : ValidationMessages.InvalidFormat;
        #endregion



        #region SearchFeatures
        public string SearchText
        {
            get => _searchText;
            set
            {
                // The cached inlines are dropped before the new text is stored, so the next read
                // of HighlightedNameInlines rebuilds them; a null value is stored as an empty
                // string.
                if (_searchText != value)
                {
                    _highlightedNameInlines = null; // Cache invalidieren
                    _searchText = value ?? string.Empty;
                    OnPropertyChanged(nameof(SearchText));
                    OnPropertyChanged(nameof(HighlightedNameInlines));
                }
            }
        }

        public InlineCollection HighlightedNameInlines
        {
            get
            {
                // The inlines are built on the first read and reused until SearchText changes,
                // since Name is init-only and cannot change.
                _highlightedNameInlines ??= BuildHighlightedInlines();
                return _highlightedNameInlines;
            }
        }


        private InlineCollection BuildHighlightedInlines()
        {
            InlineCollection inlines = [];

            // Catalogues oder leere Namen/Suche direkt als Run hinzufügen
            if (this is CatalogueNode || string.IsNullOrEmpty(Name) || string.IsNullOrEmpty(_searchText))
            {
                // Returning early on an empty search also keeps the loop below from spinning,
                // because IndexOf with an empty pattern finds it at lastIndex without moving
                // forward.
                inlines.Add(new Run(Name ?? string.Empty));
                return inlines;
            }

            // Both sides are lower-cased so the match ignores case, while the runs are cut from
            // the original Name so its casing is kept.
            string lowerName = Name.ToLowerInvariant();
            string lowerSearch = _searchText.ToLowerInvariant();
            int lastIndex = 0;

            // For example, Name "FlowRate" with search "rate" matches at index 4. The loop adds a
            // plain run "Flow" and a highlighted run "Rate", then lastIndex becomes 8 and the loop
            // ends. Any text after the last match goes into one plain run.
            while (lastIndex < Name.Length)
            {
                int foundIndex = lowerName.IndexOf(lowerSearch, lastIndex);
                if (foundIndex == -1)
                {
                    inlines.Add(new Run(Name[lastIndex..]));
                    break;
                }

                if (foundIndex > lastIndex)
                    inlines.Add(new Run(Name[lastIndex..foundIndex]));

                inlines.Add(new Run(Name.Substring(foundIndex, lowerSearch.Length))
                {
                    Background = _highlightBrush,
                    Foreground = Brushes.White,
                    FontWeight = FontWeight.SemiBold
                });

                // Skipping past the whole match means matches never overlap: searching "aa" in
                // "aaa" highlights only the first two letters.
                lastIndex = foundIndex + lowerSearch.Length;
            }

            return inlines;
        }
        #endregion
    }
}
