/*
 * Builds in code the visual tree for a TreeDataGridExpanderCell in DeviceParametersView, along
 * with the theme and template for its expand toggle. BuildExpanderCellContent lays out a colored
 * strip, a fixed slot holding the toggle and a status dot, and a named content host. It wires
 * these to the templated cell through TemplateBinding and to the row's data context through
 * path-based Binding. CreateExpanderToggleTheme gives the toggle a template from
 * BuildChevronButtonContent, and its nested styles find the icon by name, so that name must match
 * in both methods.
 */
namespace ConfigurationEditor.Infrastructure.Details.Views
{
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Controls.Converters;
    using Avalonia.Controls.Primitives;
    using Avalonia.Controls.Shapes;
    using Avalonia.Controls.Templates;
    using Avalonia.Data;
    using Avalonia.Data.Converters;
    using Avalonia.Input;
    using Avalonia.Layout;
    using Avalonia.Media;
    using Avalonia.Media.Immutable;
    using Avalonia.Media.Transformation;
    using Avalonia.Styling;
    public partial class DeviceParametersView : UserControl
    {
        /// <summary>
        /// Returns the root of the cell template. CellBorder and PART_Content are the only controls
        /// registered in nameScope, so they are the only ones that name lookups within this
        /// template can resolve.
        /// </summary>
        private static Control BuildExpanderCellContent(INameScope nameScope)
        {
            var root = new DockPanel();
            // The 3px strip docks left, and cellBorder, added second as the last child, takes all
            // remaining width.
            root.SetValue(DockPanel.LastChildFillProperty, true, BindingPriority.Template);

            var indicatorBorder = new Border();
            root.Children.Add(indicatorBorder);
            indicatorBorder.SetValue(DockPanel.DockProperty, Dock.Left, BindingPriority.Template);
            indicatorBorder.SetValue(Layoutable.WidthProperty, 3d, BindingPriority.Template);
            indicatorBorder.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Stretch, BindingPriority.Template);
            // IndicatorBrush is read from the row's data context, not the cell. If the path does
            // not resolve or yields null, the strip has no background but still takes 3px.
            indicatorBorder.Bind(Border.BackgroundProperty, new Binding("IndicatorBrush")
            {
                FallbackValue = null,
                TargetNullValue = null,
            });

            var cellBorder = new Border { Name = "CellBorder" };
            root.Children.Add(cellBorder);
            cellBorder.RegisterInNameScope(nameScope);
            cellBorder.Bind(Border.BackgroundProperty, (IBinding)new TemplateBinding(TemplatedControl.BackgroundProperty));
            cellBorder.Bind(Border.BorderBrushProperty, (IBinding)new TemplateBinding(TemplatedControl.BorderBrushProperty));
            cellBorder.Bind(Border.BorderThicknessProperty, (IBinding)new TemplateBinding(TemplatedControl.BorderThicknessProperty));
            cellBorder.Bind(Border.CornerRadiusProperty, (IBinding)new TemplateBinding(TemplatedControl.CornerRadiusProperty));
            // IndentConverter turns the cell's Indent into the border's padding, shifting the
            // expander and content right per tree level. Padding takes a Thickness, so the
            // converted value must be one.
            cellBorder.Bind(Decorator.PaddingProperty, (IBinding)new TemplateBinding(TreeDataGridExpanderCell.IndentProperty)
            {
                Converter = IndentConverter.Instance,
            });

            var cellPanel = new DockPanel();
            cellBorder.Child = cellPanel;

            var expanderBorder = new Border();
            cellPanel.Children.Add(expanderBorder);
            expanderBorder.SetValue(DockPanel.DockProperty, Dock.Left, BindingPriority.Template);
            // With 6px margins on each side, the 20px slot uses 32px of width. The slot stays in
            // layout even when the toggle hides, so content in rows with and without an expander
            // lines up.
            expanderBorder.SetValue(Layoutable.MarginProperty, new Thickness(6, 0, 6, 0), BindingPriority.Template);
            expanderBorder.SetValue(Layoutable.WidthProperty, 20d, BindingPriority.Template);
            expanderBorder.SetValue(Layoutable.HeightProperty, 20d, BindingPriority.Template);

            var expanderPanel = new Panel();
            expanderBorder.Child = expanderPanel;

            var expanderButton = new ToggleButton();
            expanderPanel.Children.Add(expanderButton);
            // The toggle cannot take focus, so clicking it leaves keyboard focus where it was.
            expanderButton.SetValue(InputElement.FocusableProperty, false, BindingPriority.Template);
            expanderButton.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch, BindingPriority.Template);
            expanderButton.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Stretch, BindingPriority.Template);
            // TwoWay keeps IsChecked and the cell's IsExpanded in step: a click expands or
            // collapses the row, and expansion changed elsewhere updates the toggle.
            expanderButton.Bind(ToggleButton.IsCheckedProperty, (IBinding)new TemplateBinding(TreeDataGridExpanderCell.IsExpandedProperty)
            {
                Mode = BindingMode.TwoWay,
            });
            // Only the toggle hides when ShowExpander is false; the dot below is a sibling and can
            // still show.
            expanderButton.Bind(Visual.IsVisibleProperty, (IBinding)new TemplateBinding(TreeDataGridExpanderCell.ShowExpanderProperty));
            expanderButton.SetValue(StyledElement.ThemeProperty, CreateExpanderToggleTheme(), BindingPriority.Template);

            // The dot is drawn over the toggle in the same Panel and ignores hit tests, so clicks
            // reach the button beneath.
            var expanderIndicator = new Ellipse();
            expanderPanel.Children.Add(expanderIndicator);
            expanderIndicator.SetValue(Layoutable.WidthProperty, 6d, BindingPriority.Template);
            expanderIndicator.SetValue(Layoutable.HeightProperty, 6d, BindingPriority.Template);
            expanderIndicator.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Right, BindingPriority.Template);
            expanderIndicator.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Top, BindingPriority.Template);
            expanderIndicator.SetValue(InputElement.IsHitTestVisibleProperty, false, BindingPriority.Template);
            // Aligning top-right in the 20px slot places the 6px dot at x 14 to 20. Translating by
            // 3px moves it to 17 to 23, centring it on the slot's right edge.
            expanderIndicator.SetValue(Visual.RenderTransformProperty, TransformOperations.Parse("translate(3px, 0px)"), BindingPriority.Template);
            expanderIndicator.Bind(Shape.FillProperty, new Binding("ExpanderIndicatorBrush")
            {
                FallbackValue = null,
                TargetNullValue = null,
            });
            // The dot shows only when ExpanderIndicatorBrush is non-null, and a path that does not
            // resolve falls back to false, hiding it.
            expanderIndicator.Bind(Visual.IsVisibleProperty, new Binding("ExpanderIndicatorBrush")
            {
                Converter = ObjectConverters.IsNotNull,
                FallbackValue = false,
            });

            // As the last child of cellPanel, the host for the cell's actual content fills
            // whatever width the expander slot leaves.
            var content = new Decorator { Name = "PART_Content" };
            cellPanel.Children.Add(content);
            content.RegisterInNameScope(nameScope);

            return root;
        }

        /// <summary>
        /// Each call builds a new theme. Styles with a pseudo-class apply at a trigger priority
        /// above Template, so they can replace the icon's Data and Foreground that
        /// BuildChevronButtonContent sets at Template priority.
        /// </summary>
        private static ControlTheme CreateExpanderToggleTheme()
        {
            var theme = new ControlTheme(typeof(ToggleButton));
            theme.Setters.Add(new Setter(
                TemplatedControl.TemplateProperty,
                new FuncControlTemplate<ToggleButton>((_, scope) => BuildChevronButtonContent(scope))));

            // Nesting targets the ToggleButton itself, and Template() descends into its template
            // to the PathIcon named ChevronIcon, so while checked the icon's geometry is swapped.
            var checkedStyle = new Style(x => x.Nesting().Class(":checked").Template().OfType<PathIcon>().Name("ChevronIcon"));
            checkedStyle.Setters.Add(new Setter(
                PathIcon.DataProperty,
                Geometry.Parse("M0.184239 0.179604C0.429892 -0.0598681 0.828173 -0.0598681 1.07383 0.179604L4.5 3.51959L7.92617 0.179604C8.17183 -0.0598681 8.57011 -0.0598681 8.81576 0.179604C9.06141 0.419077 9.06141 0.807338 8.81576 1.04681L4.94479 4.8204C4.69914 5.05987 4.30086 5.05987 4.05521 4.8204L0.184239 1.04681C-0.0614131 0.807338 -0.0614131 0.419077 0.184239 0.179604Z")));
            theme.Children.Add(checkedStyle);

            // Hovering changes only the icon's color, leaving whichever geometry the checked state
            // selected.
            var pointerOverStyle = new Style(x => x.Nesting().Class(":pointerover").Template().OfType<PathIcon>().Name("ChevronIcon"));
            pointerOverStyle.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, new ImmutableSolidColorBrush(0xFF828DA9u)));
            theme.Children.Add(pointerOverStyle);

            return theme;
        }

        /// <summary>
        /// Builds the toggle's template content. The icon must keep the name ChevronIcon for the
        /// theme's styles to find it.
        /// </summary>
        private static Control BuildChevronButtonContent(INameScope nameScope)
        {
            var root = new Border();
            // The border stretches over the whole button with a background set, so the area around
            // the 9px icon is painted and, if that brush is not null, also takes pointer input.
            root.SetValue(Border.BackgroundProperty, TransparentBrush, BindingPriority.Template);
            root.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch, BindingPriority.Template);
            root.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Stretch, BindingPriority.Template);

            var chevronIcon = new PathIcon { Name = "ChevronIcon" };
            root.Child = chevronIcon;
            chevronIcon.RegisterInNameScope(nameScope);
            chevronIcon.SetValue(
                PathIcon.DataProperty,
                Geometry.Parse("M0.179604 8.81576C-0.0598681 8.57011 -0.0598681 8.17183 0.179604 7.92617L3.51959 4.5L0.179604 1.07383C-0.059868 0.828174 -0.059868 0.429892 0.179604 0.184239C0.419077 -0.0614119 0.807338 -0.0614118 1.04681 0.184239L4.8204 4.05521C5.05987 4.30086 5.05987 4.69914 4.8204 4.94479L1.04681 8.81576C0.807338 9.06141 0.419077 9.06141 0.179604 8.81576Z"),
                BindingPriority.Template);
            chevronIcon.SetValue(Layoutable.WidthProperty, 9d, BindingPriority.Template);
            chevronIcon.SetValue(Layoutable.HeightProperty, 9d, BindingPriority.Template);
            // This is the default icon color, which the :pointerover style replaces while the
            // pointer is over the button.
            chevronIcon.SetValue(TemplatedControl.ForegroundProperty, new ImmutableSolidColorBrush(0xFF9498A3u), BindingPriority.Template);
            chevronIcon.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);
            chevronIcon.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);

            return root;
        }
    }
}
