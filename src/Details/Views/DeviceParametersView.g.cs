using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using ConfigurationEditor.Infrastructure.Details.Views.Icons;

namespace ConfigurationEditor.Infrastructure.Details.Views {
    public partial class DeviceParametersView : Avalonia.Controls.UserControl {
        private static void PopulateLayout(DeviceParametersView view) {
            var nameScope = new NameScope();

            view.Styles.Add(new Style(x => x.OfType<TextBlock>().Class("parameterValueStyle")) {
                Setters = {
                    new Setter(TextBlock.BackgroundProperty, TransparentBrush),
                    new Setter(TextBlock.ForegroundProperty, new ImmutableSolidColorBrush(4291283406u)),
                    new Setter(TextBlock.PaddingProperty, new Thickness(16, 2, 16, 2)),
                    new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 0, 0)),
                    new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
                    new Setter(TextBlock.FontSizeProperty, 14.0),
                    new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis)
                }
            });

            view.Styles.Add(new Style(x => x.OfType<TextBox>().Class("configInput")) {
                Setters = {
                    new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0, 0, 0, 0)),
                    new Setter(TemplatedControl.ForegroundProperty, new ImmutableSolidColorBrush(4291283406u)),
                    new Setter(TemplatedControl.PaddingProperty, new Thickness(16, 6, 16, 6)),
                    new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 0, 0)),
                    new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
                    new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(0, 0, 0, 0))
                },
                Children = {
                    new Style(x => x.Nesting().Class(":focus").Template().OfType<Border>().Name("PART_BorderElement")) {
                        Setters = {
                            new Setter(Border.BorderThicknessProperty, new Thickness(1, 3, 1, 3)),
                            new Setter(Border.BorderBrushProperty, new ImmutableSolidColorBrush(4283860189u)),
                            new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(4280690732u))
                        }
                    },
                    new Style(x => x.Nesting().Class(":disabled").Template().OfType<Border>().Name("PART_BorderElement")) {
                        Setters = {
                            new Setter(Border.BackgroundProperty, TransparentBrush)
                        }
                    },
                    new Style(x => x.Nesting().Class(":disabled")) {
                        Setters = {
                            new Setter(TemplatedControl.ForegroundProperty, new ImmutableSolidColorBrush(4283981420u)),
                            new Setter(TemplatedControl.BackgroundProperty, TransparentBrush)
                        }
                    }
                }
            });

            view.Styles.Add(new Style(x => x.OfType<ComboBox>().Class("configCombo").Template().OfType<Popup>().Name("PART_Popup")) {
                Setters = {
                    new Setter(Popup.PlacementProperty, PlacementMode.Bottom),
                    new Setter(Popup.VerticalOffsetProperty, 0.0)
                }
            });

            view.Styles.Add(new Style(x => x.OfType<ComboBox>().Class("configCombo").Class(":pointerover").Template().OfType<Border>().Name("Background")) {
                Setters = {
                    new Setter(Border.BackgroundProperty, TransparentBrush),
                    new Setter(Border.BorderBrushProperty, TransparentBrush)
                }
            });

            view.Styles.Add(new Style(x => x.OfType<ComboBox>().Class("configCombo").Class(":focus").Template().OfType<Border>().Name("Background")) {
                Setters = {
                    new Setter(Border.BorderThicknessProperty, new Thickness(1, 3, 1, 3)),
                    new Setter(Border.CornerRadiusProperty, new CornerRadius(0, 0, 0, 0)),
                    new Setter(Border.BorderBrushProperty, new ImmutableSolidColorBrush(4283860189u)),
                    new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(4280690732u))
                }
            });

            view.Styles.Add(new Style(x => x.OfType<ComboBox>().Class("configCombo").Class(":disabled").Template().OfType<Border>().Name("Background")) {
                Setters = {
                    new Setter(Border.BackgroundProperty, TransparentBrush),
                    new Setter(TextBlock.ForegroundProperty, new ImmutableSolidColorBrush(4291283406u)),
                    new Setter(Border.BorderThicknessProperty, new Thickness(0, 0, 0, 0))
                }
            });

            view.Styles.Add(new Style(x => x.OfType<ComboBox>().Class("configCombo").Class(":disabled").Template().OfType<ContentControl>().Name("ContentPresenter")) {
                Setters = {
                    new Setter(TextBlock.ForegroundProperty, new ImmutableSolidColorBrush(4291283406u))
                }
            });

            view.Styles.Add(new Style(x => x.OfType<ComboBox>().Class("Property")) {
                Setters = {
                    new Setter(Layoutable.WidthProperty, 162.0),
                    new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("DarkGray15"))
                }
            });

            view.Styles.Add(new Style(x => x.OfType<ComboBox>().Class("Property").Descendant().OfType<Border>()) {
                Setters = {
                    new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("DarkGray10"))
                }
            });

            view.Styles.Add(new Style(x => x.OfType<Button>().Class("toolbar-button")) {
                Setters = {
                    new Setter(Layoutable.WidthProperty, 32.0),
                    new Setter(Layoutable.HeightProperty, 32.0),
                    new Setter(TemplatedControl.BackgroundProperty, TransparentBrush),
                    new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0, 0, 0, 0))
                }
            });

            view.Styles.Add(new Style(x => x.OfType<Button>().Class("toolbar-button").Class(":disabled").Template().OfType<ContentPresenter>()) {
                Setters = {
                    new Setter(ContentPresenter.BackgroundProperty, TransparentBrush)
                }
            });

            var resources = (ResourceDictionary)view.Resources;
            resources.AddDeferred("TransparentToolTip", BuildTransparentToolTip);
            resources.AddDeferred("NormalIconConverter", BuildNormalIconConverter);
            resources.AddDeferred("ActiveIconConverter", BuildActiveIconConverter);
            resources.AddDeferred("DisabledIconConverter", BuildDisabledIconConverter);
            resources.AddDeferred("EmptyFallback", BuildEmptyFallback);
            resources.AddDeferred("DeviceDateTimeConverter", BuildDeviceDateTimeConverter);
            resources.AddDeferred("DeviceTimeSpanConverter", BuildDeviceTimeSpanConverter);
            resources.AddDeferred("DateTimeDisplayConverter", BuildDateTimeDisplayConverter);
            resources.AddDeferred("TimeSpanDisplayConverter", BuildTimeSpanDisplayConverter);
            resources.AddDeferred("CatalogueTemplate", BuildCatalogueTemplate);
            resources.AddDeferred("CatalogueNameTemplate", BuildCatalogueNameTemplate);
            resources.AddDeferred("TextDeviceTemplate", BuildTextDeviceTemplate);
            resources.AddDeferred("DateTimeDeviceTemplate", BuildDateTimeDeviceTemplate);
            resources.AddDeferred("DateDeviceTemplate", BuildDateDeviceTemplate);
            resources.AddDeferred("TimeDeviceTemplate", BuildTimeDeviceTemplate);
            resources.AddDeferred("BitmaskDeviceTemplate", BuildBitmaskDeviceTemplate);
            resources.AddDeferred("FactoryValueTemplate", BuildFactoryValueTemplate);
            resources.AddDeferred("RangeValueTemplate", BuildRangeValueTemplate);
            resources.AddDeferred("RangeValueSelector", BuildRangeValueSelector);
            resources.AddDeferred("FactoryValueSelector", BuildFactoryValueSelector);
            resources.AddDeferred("DeviceValueSelector", BuildDeviceValueSelector);
            resources.AddDeferred("BitmaskPreparedTemplate", BuildBitmaskPreparedTemplate);
            resources.AddDeferred("EnumPreparedTemplate", BuildEnumPreparedTemplate);
            resources.AddDeferred("DateTimePreparedTemplate", BuildDateTimePreparedTemplate);
            resources.AddDeferred("DatePreparedTemplate", BuildDatePreparedTemplate);
            resources.AddDeferred("TimePreparedTemplate", BuildTimePreparedTemplate);
            resources.AddDeferred("BoolPreparedTemplate", BuildBoolPreparedTemplate);
            resources.AddDeferred("TextPreparedTemplate", BuildTextPreparedTemplate);
            resources.AddDeferred("PreparedValueSelector", BuildPreparedValueSelector);

            var normalIconConverter = view.FindResource("NormalIconConverter") as IValueConverter;
            var activeIconConverter = view.FindResource("ActiveIconConverter") as IValueConverter;
            var disabledIconConverter = view.FindResource("DisabledIconConverter") as IValueConverter;

            var rootGrid = new Grid {
                Background = new ImmutableSolidColorBrush(4281217334u),
                RowDefinitions = new RowDefinitions {
                    new RowDefinition(40, GridUnitType.Pixel),
                    new RowDefinition(1, GridUnitType.Star),
                    new RowDefinition(0, GridUnitType.Auto)
                }
            };
            view.Content = rootGrid;

            var toolbarBorder = new Border {
                Padding = new Thickness(14, 14, 14, 14)
            };
            Grid.SetRow(toolbarBorder, 0);
            rootGrid.Children.Add(toolbarBorder);

            var toolbarGrid = new Grid {
                ColumnDefinitions = new ColumnDefinitions {
                    new ColumnDefinition(1, GridUnitType.Star),
                    new ColumnDefinition(0, GridUnitType.Auto)
                }
            };
            toolbarBorder.Child = toolbarGrid;

            var actionsPanel = new StackPanel {
                Orientation = Orientation.Horizontal,
                Spacing = 0.0,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(actionsPanel, 0);
            toolbarGrid.Children.Add(actionsPanel);

            // Polling
            var pollingButton = new Button();
            actionsPanel.Children.Add(pollingButton);
            pollingButton.Classes.Add("toolbar-button");
            pollingButton.Bind(Button.CommandProperty, new Binding("ViewModel.TogglePollingCommand"));
            pollingButton.Bind(Visual.IsVisibleProperty, new Binding("ViewModel.IsDeviceOnline"));
            ToolTip.SetTip(pollingButton, ConfigurationEditor.Infrastructure.Properties.Resources.ToolbarPollingTooltip);
            var pollingIcons = new Panel();
            pollingButton.Content = new Viewbox { Width = 20.0, Height = 20.0, Child = pollingIcons };
            var pollingIcon = new PollingIcon();
            pollingIcons.Children.Add(pollingIcon);
            pollingIcon.Bind(Visual.IsVisibleProperty, new Binding("!ViewModel.IsPollingActive"));
            var pollingActiveIcon = new PollingActiveIcon();
            pollingIcons.Children.Add(pollingActiveIcon);
            pollingActiveIcon.Bind(Visual.IsVisibleProperty, new Binding("ViewModel.IsPollingActive"));

            var pollingSeparator = new Border {
                Width = 1.0,
                Height = 20.0
            };
            actionsPanel.Children.Add(pollingSeparator);
            pollingSeparator.Bind(Visual.IsVisibleProperty, new Binding("ViewModel.IsDeviceOnline"));
            pollingSeparator.Background = new ImmutableSolidColorBrush(4283981420u);
            pollingSeparator.Margin = new Thickness(4, 0, 4, 0);

            // Read
            var readButton = new Button();
            actionsPanel.Children.Add(readButton);
            readButton.Classes.Add("toolbar-button");
            readButton.Bind(Button.CommandProperty, new Binding("ViewModel.ReadValuesCommand"));
            readButton.Bind(Visual.IsVisibleProperty, new Binding("ViewModel.IsDeviceOnline"));
            ToolTip.SetTip(readButton, ConfigurationEditor.Infrastructure.Properties.Resources.ToolbarReadTooltip);
            var readIcons = new Panel();
            readButton.Content = new Viewbox { Width = 20.0, Height = 20.0, Child = readIcons };
            var readIcon = new ReadValuesIcon();
            readIcons.Children.Add(readIcon);
            readIcon.Bind(Visual.IsVisibleProperty, new Binding("ViewModel.CurrentActiveOperation") {
                Converter = normalIconConverter,
                ConverterParameter = "Read"
            });
            var readActiveIcon = new ReadValuesActiveIcon();
            readIcons.Children.Add(readActiveIcon);
            readActiveIcon.Bind(Visual.IsVisibleProperty, new Binding("ViewModel.CurrentActiveOperation") {
                Converter = activeIconConverter,
                ConverterParameter = "Read"
            });
            var readDisabledIcon = new ReadValuesDisabledIcon();
            readIcons.Children.Add(readDisabledIcon);
            readDisabledIcon.Bind(Visual.IsVisibleProperty, new Binding("ViewModel.CurrentActiveOperation") {
                Converter = disabledIconConverter,
                ConverterParameter = "Read"
            });

            // Write
            var writeButton = new Button();
            actionsPanel.Children.Add(writeButton);
            writeButton.Classes.Add("toolbar-button");
            writeButton.Bind(Button.CommandProperty, new Binding("ViewModel.WriteValuesCommand"));
            writeButton.Bind(Visual.IsVisibleProperty, new Binding("ViewModel.IsDeviceOnline"));
            ToolTip.SetTip(writeButton, ConfigurationEditor.Infrastructure.Properties.Resources.ToolbarWriteTooltip);
            var writeIcons = new Panel();
            writeButton.Content = new Viewbox { Width = 20.0, Height = 20.0, Child = writeIcons };
            var writeIcon = new WriteValuesIcon();
            writeIcons.Children.Add(writeIcon);
            writeIcon.Bind(Visual.IsVisibleProperty, new Binding("ViewModel.CurrentActiveOperation") {
                Converter = normalIconConverter,
                ConverterParameter = "Write"
            });
            var writeActiveIcon = new WriteValuesActiveIcon();
            writeIcons.Children.Add(writeActiveIcon);
            writeActiveIcon.Bind(Visual.IsVisibleProperty, new Binding("ViewModel.CurrentActiveOperation") {
                Converter = activeIconConverter,
                ConverterParameter = "Write"
            });
            var writeDisabledIcon = new WriteValuesDisabledIcon();
            writeIcons.Children.Add(writeDisabledIcon);
            writeDisabledIcon.Bind(Visual.IsVisibleProperty, new Binding("!ViewModel.IsWriteEnabled"));

            // Reboot
            var rebootButton = new Button();
            actionsPanel.Children.Add(rebootButton);
            rebootButton.Classes.Add("toolbar-button");
            rebootButton.Bind(Button.CommandProperty, new Binding("ViewModel.RebootDeviceCommand"));
            rebootButton.Bind(Visual.IsVisibleProperty, new Binding("ViewModel.IsDeviceOnline"));
            ToolTip.SetTip(rebootButton, ConfigurationEditor.Infrastructure.Properties.Resources.ToolbarRebootTooltip);
            var rebootIcons = new Panel();
            rebootButton.Content = new Viewbox { Width = 20.0, Height = 20.0, Child = rebootIcons };
            var rebootIcon = new RebootDeviceIcon();
            rebootIcons.Children.Add(rebootIcon);
            rebootIcon.Bind(Visual.IsVisibleProperty, new Binding("ViewModel.CurrentActiveOperation") {
                Converter = normalIconConverter,
                ConverterParameter = "Reboot"
            });
            var rebootActiveIcon = new RebootDeviceDisabledIcon();
            rebootIcons.Children.Add(rebootActiveIcon);
            rebootActiveIcon.Bind(Visual.IsVisibleProperty, new Binding("ViewModel.CurrentActiveOperation") {
                Converter = activeIconConverter,
                ConverterParameter = "Reboot"
            });
            var rebootDisabledIcon = new RebootDeviceDisabledIcon();
            rebootIcons.Children.Add(rebootDisabledIcon);
            rebootDisabledIcon.Bind(Visual.IsVisibleProperty, new Binding("ViewModel.CurrentActiveOperation") {
                Converter = disabledIconConverter,
                ConverterParameter = "Reboot"
            });

            // Factory reset
            var factoryResetButton = new Button();
            actionsPanel.Children.Add(factoryResetButton);
            factoryResetButton.Classes.Add("toolbar-button");
            factoryResetButton.Bind(Button.CommandProperty, new Binding("ViewModel.FactoryResetCommand"));
            factoryResetButton.Bind(Visual.IsVisibleProperty, new Binding("ViewModel.IsDeviceOnline"));
            ToolTip.SetTip(factoryResetButton, ConfigurationEditor.Infrastructure.Properties.Resources.ToolbarFactoryResetTooltip);
            var factoryResetIcons = new Panel();
            factoryResetButton.Content = new Viewbox { Width = 20.0, Height = 20.0, Child = factoryResetIcons };
            var factoryResetIcon = new FactoryResetIcon();
            factoryResetIcons.Children.Add(factoryResetIcon);
            factoryResetIcon.Bind(Visual.IsVisibleProperty, new Binding("ViewModel.CurrentActiveOperation") {
                Converter = normalIconConverter,
                ConverterParameter = "FactoryReset"
            });
            var factoryResetActiveIcon = new FactoryResetDisabledIcon();
            factoryResetIcons.Children.Add(factoryResetActiveIcon);
            factoryResetActiveIcon.Bind(Visual.IsVisibleProperty, new Binding("ViewModel.CurrentActiveOperation") {
                Converter = activeIconConverter,
                ConverterParameter = "FactoryReset"
            });
            var factoryResetDisabledIcon = new FactoryResetDisabledIcon();
            factoryResetIcons.Children.Add(factoryResetDisabledIcon);
            factoryResetDisabledIcon.Bind(Visual.IsVisibleProperty, new Binding("ViewModel.CurrentActiveOperation") {
                Converter = disabledIconConverter,
                ConverterParameter = "FactoryReset"
            });

            // Clear prepared values
            var clearPreparedButton = new Button();
            actionsPanel.Children.Add(clearPreparedButton);
            clearPreparedButton.Classes.Add("toolbar-button");
            clearPreparedButton.Bind(Button.CommandProperty, new Binding("ViewModel.ClearPreparedValuesCommand"));
            ToolTip.SetTip(clearPreparedButton, ConfigurationEditor.Infrastructure.Properties.Resources.ToolbarClearPreparedValuesTooltip);
            var clearPreparedIcons = new Panel();
            clearPreparedButton.Content = new Viewbox { Width = 20.0, Height = 20.0, Child = clearPreparedIcons };
            var clearPreparedIcon = new ClearPreparedValuesIcon();
            clearPreparedIcons.Children.Add(clearPreparedIcon);
            clearPreparedIcon.Bind(Visual.IsVisibleProperty, new Binding("ViewModel.CanExecuteClearPreparedValues"));
            var clearPreparedDisabledIcon = new ClearPreparedValuesDisabledIcon();
            clearPreparedIcons.Children.Add(clearPreparedDisabledIcon);
            clearPreparedDisabledIcon.Bind(Visual.IsVisibleProperty, new Binding("!ViewModel.CanExecuteClearPreparedValues"));

            var actionsSeparator = new Border {
                Width = 1.0,
                Height = 20.0,
                Background = new ImmutableSolidColorBrush(4283981420u),
                Margin = new Thickness(4, 0, 4, 0)
            };
            actionsPanel.Children.Add(actionsSeparator);
            actionsSeparator.Bind(Visual.IsVisibleProperty, new Binding("ViewModel.IsDeviceOnline"));

            var navigationGrid = new Grid {
                ColumnDefinitions = new ColumnDefinitions {
                    new ColumnDefinition(1, GridUnitType.Star),
                    new ColumnDefinition(0, GridUnitType.Auto),
                    new ColumnDefinition(0, GridUnitType.Auto),
                    new ColumnDefinition(0, GridUnitType.Auto)
                }
            };
            Grid.SetColumn(navigationGrid, 1);
            toolbarGrid.Children.Add(navigationGrid);

            var searchGrid = new Grid {
                Name = "searchGrid"
            };
            Grid.SetColumn(searchGrid, 0);
            navigationGrid.Children.Add(searchGrid);
            nameScope.Register("searchGrid", searchGrid);
            searchGrid.Bind(Visual.IsVisibleProperty, new Binding("ViewModel.IsSearchVisible"));
            searchGrid.Width = 248.0;
            searchGrid.Height = 28.0;
            searchGrid.Margin = new Thickness(0, 0, 8, 0);
            searchGrid.VerticalAlignment = VerticalAlignment.Center;

            var searchTextBox = new TextBox {
                Name = "searchTextBox"
            };
            searchGrid.Children.Add(searchTextBox);
            nameScope.Register("searchTextBox", searchTextBox);
            searchTextBox.Bind(TextBox.TextProperty, new Binding("ViewModel.SearchText"));
            searchTextBox.Height = 28.0;
            searchTextBox.VerticalContentAlignment = VerticalAlignment.Center;
            searchTextBox.Background = new ImmutableSolidColorBrush(4280427045u);
            searchTextBox.BorderBrush = new ImmutableSolidColorBrush(4283981420u);
            searchTextBox.BorderThickness = new Thickness(1, 1, 1, 1);
            searchTextBox.CornerRadius = new CornerRadius(6, 6, 6, 6);
            searchTextBox.Padding = new Thickness(12, 0, 28, 0);
            searchTextBox.FontSize = 14.0;
            searchTextBox.Foreground = new ImmutableSolidColorBrush(4292927712u);
            searchTextBox.Styles.Add(new Style(x => x.OfType<TextBox>().Class(":focus").Template().OfType<Border>().Name("PART_BorderElement")) {
                Setters = {
                    new Setter(Border.BorderBrushProperty, new ImmutableSolidColorBrush(4283981420u))
                }
            });

            var clearSearchButton = new Button {
                Name = "clearSearchButton"
            };
            searchGrid.Children.Add(clearSearchButton);
            nameScope.Register("clearSearchButton", clearSearchButton);
            clearSearchButton.Click += view.ClearSearchButton_Click;
            clearSearchButton.HorizontalAlignment = HorizontalAlignment.Right;
            clearSearchButton.VerticalAlignment = VerticalAlignment.Center;
            clearSearchButton.Width = 20.0;
            clearSearchButton.Height = 20.0;
            clearSearchButton.Margin = new Thickness(0, 0, 4, 0);
            clearSearchButton.Padding = new Thickness(0, 0, 0, 0);
            clearSearchButton.Background = TransparentBrush;
            clearSearchButton.BorderThickness = new Thickness(0, 0, 0, 0);
            clearSearchButton.Bind(Visual.IsVisibleProperty, new Binding("ViewModel.SearchText.Length"));
            clearSearchButton.Bind(Button.CommandProperty, new Binding("ViewModel.ClearSearchCommand"));
            clearSearchButton.Cursor = new Cursor(StandardCursorType.Hand);
            var clearSearchIcon = new Panel {
                Width = 20.0,
                Height = 20.0
            };
            clearSearchButton.Content = clearSearchIcon;
            clearSearchIcon.Children.Add(new Avalonia.Controls.Shapes.Path {
                Fill = new ImmutableSolidColorBrush(4291283406u),
                Data = Geometry.Parse("M12.7461 6.21484C13.033 5.92825 13.4983 5.92803 13.7852 6.21484C14.072 6.50165 14.0718 6.96696 13.7852 7.25391L11.0391 10L13.7852 12.7461C14.0718 13.033 14.072 13.4983 13.7852 13.7852C13.4983 14.072 13.033 14.0718 12.7461 13.7852L10 11.0391L7.25391 13.7852C6.96696 14.0718 6.50165 14.072 6.21484 13.7852C5.92803 13.4983 5.92825 13.033 6.21484 12.7461L8.96094 10L6.21484 7.25391C5.92825 6.96696 5.92803 6.50165 6.21484 6.21484C6.50165 5.92803 6.96696 5.92825 7.25391 6.21484L10 8.96094L12.7461 6.21484Z")
            });

            var searchButton = new Button {
                Width = 32.0,
                Height = 32.0,
                Background = TransparentBrush,
                BorderThickness = new Thickness(0, 0, 0, 0),
                CornerRadius = new CornerRadius(4, 4, 4, 4)
            };
            Grid.SetColumn(searchButton, 1);
            navigationGrid.Children.Add(searchButton);
            searchButton.Bind(Button.CommandProperty, new Binding("ViewModel.ToggleSearchCommand"));
            ToolTip.SetTip(searchButton, ConfigurationEditor.Infrastructure.Properties.Resources.ToolbarSearchTooltip);
            searchButton.Content = new Viewbox { Width = 20.0, Height = 20.0, Child = new SearchIcon() };

            var expandAllButton = new Button {
                Width = 32.0,
                Height = 32.0,
                Margin = new Thickness(4, 0, 0, 0),
                Background = TransparentBrush,
                BorderThickness = new Thickness(0, 0, 0, 0),
                CornerRadius = new CornerRadius(4, 4, 4, 4)
            };
            Grid.SetColumn(expandAllButton, 2);
            navigationGrid.Children.Add(expandAllButton);
            expandAllButton.Bind(Button.CommandProperty, new Binding("ViewModel.ExpandAllCommand"));
            ToolTip.SetTip(expandAllButton, ConfigurationEditor.Infrastructure.Properties.Resources.ToolbarExpandAllTooltip);
            expandAllButton.Content = new Viewbox { Width = 20.0, Height = 20.0, Child = new ExpandParametersIcon() };

            var collapseAllButton = new Button {
                Width = 32.0,
                Height = 32.0,
                Margin = new Thickness(4, 0, 0, 0),
                Background = TransparentBrush,
                BorderThickness = new Thickness(0, 0, 0, 0),
                CornerRadius = new CornerRadius(4, 4, 4, 4)
            };
            Grid.SetColumn(collapseAllButton, 3);
            navigationGrid.Children.Add(collapseAllButton);
            collapseAllButton.Bind(Button.CommandProperty, new Binding("ViewModel.CollapseAllCommand"));
            ToolTip.SetTip(collapseAllButton, ConfigurationEditor.Infrastructure.Properties.Resources.ToolbarCollapseAllTooltip);
            collapseAllButton.Content = new Viewbox { Width = 20.0, Height = 20.0, Child = new CollapseParametersIcon() };

            var contentGrid = new Grid();
            Grid.SetRow(contentGrid, 1);
            rootGrid.Children.Add(contentGrid);

            var parametersTreeDataGrid = new TreeDataGrid {
                Name = "parametersTreeDataGrid"
            };
            contentGrid.Children.Add(parametersTreeDataGrid);
            nameScope.Register("parametersTreeDataGrid", parametersTreeDataGrid);
            parametersTreeDataGrid.Bind(TreeDataGrid.SourceProperty, new Binding("ViewModel.TreeSource"));
            parametersTreeDataGrid.CanUserResizeColumns = false;
            parametersTreeDataGrid.CanUserSortColumns = false;
            parametersTreeDataGrid.BorderBrush = new ImmutableSolidColorBrush(4283981420u);
            parametersTreeDataGrid.Background = new ImmutableSolidColorBrush(4280690732u);
            parametersTreeDataGrid.BorderThickness = new Thickness(0, 1, 0, 0);

            parametersTreeDataGrid.Styles.Add(new Style(x => x.OfType<TreeDataGridRow>().Class(":selected")) {
                Setters = {
                    new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(4279246651u)),
                    new Setter(TemplatedControl.ForegroundProperty, new ImmutableSolidColorBrush(4291283406u))
                }
            });

            parametersTreeDataGrid.Styles.Add(new Style(x => x.OfType<TreeDataGridColumnHeader>()) {
                Setters = {
                    new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(4281217334u)),
                    new Setter(TemplatedControl.ForegroundProperty, new ImmutableSolidColorBrush(4291283406u)),
                    new Setter(TemplatedControl.PaddingProperty, new Thickness(14, 4, 14, 4)),
                    new Setter(TemplatedControl.FontSizeProperty, 12.0)
                }
            });

            parametersTreeDataGrid.Styles.Add(new Style(x => x.OfType<TreeDataGridCell>()) {
                Setters = {
                    new Setter(TemplatedControl.PaddingProperty, new Thickness(8, 4, 8, 4)),
                    new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
                    new Setter(Control.FocusAdornerProperty, null)
                }
            });

            parametersTreeDataGrid.Styles.Add(new Style(x => x.OfType<TreeDataGridExpanderCell>().PropertyEquals(TreeDataGridExpanderCell.IsExpandedProperty, true)) {
                Setters = {
                    new Setter(TemplatedControl.FontWeightProperty, FontWeight.SemiBold)
                }
            });

            parametersTreeDataGrid.Styles.Add(new Style(x => x.OfType<TreeDataGridExpanderCell>()) {
                Setters = {
                    new Setter(TemplatedControl.TemplateProperty, new Avalonia.Markup.Xaml.Templates.ControlTemplate {
                        Content = (Func<IServiceProvider, object>)BuildExpanderCellTemplate
                    })
                },
                Children = {
                    new Style(x => x.Nesting().Template().OfType<Decorator>().Descendant().Is<TreeDataGridCell>()) {
                        Setters = {
                            new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0, 0, 0, 0)),
                            new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 0, 0)),
                            new Setter(TemplatedControl.PaddingProperty, new Thickness(0, 0, 0, 0))
                        }
                    }
                }
            });

            var parameterContextMenu = new ContextMenu();
            parameterContextMenu.Opened += view.ParameterContextMenu_Opened;
            parameterContextMenu.Width = 342.0;
            var clearPreparedValueItem = new MenuItem();
            parameterContextMenu.Items.Add(clearPreparedValueItem);
            clearPreparedValueItem.Header = ConfigurationEditor.Infrastructure.Properties.Resources.ContextMenuClearPreparedValue;
            clearPreparedValueItem.Bind(MenuItem.CommandProperty, new Binding("DataContext.Context.ContextMenuClearPreparedValueCommand") {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) {
                    AncestorType = typeof(TreeDataGrid),
                    Tree = TreeType.Logical
                }
            });
            clearPreparedValueItem.Bind(Visual.IsVisibleProperty, new Binding("IsPrepared"));
            clearPreparedValueItem.Bind(MenuItem.CommandParameterProperty, new Binding());

            parametersTreeDataGrid.Styles.Add(new Style(x => x.OfType<TreeDataGridRow>()) {
                Setters = {
                    new Setter(Layoutable.HeightProperty, 28.0),
                    new Setter(TemplatedControl.BorderBrushProperty, CellBorderBrush),
                    new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0, 0, 0, 1)),
                    new Setter(TemplatedControl.BackgroundProperty, new Binding("RowBackground")),
                    new Setter(Control.ContextMenuProperty, parameterContextMenu)
                }
            });

            var emptySearchText = new TextBlock();
            contentGrid.Children.Add(emptySearchText);
            emptySearchText.Bind(Visual.IsVisibleProperty, new Binding("ViewModel.IsSearchResultEmpty"));
            emptySearchText.Text = ConfigurationEditor.Infrastructure.Properties.Resources.EmptySearchResultsMessage;
            emptySearchText.FontSize = 14.0;
            emptySearchText.Foreground = new ImmutableSolidColorBrush(4289704633u);
            emptySearchText.Margin = new Thickness(0, 44, 0, 44);
            emptySearchText.Padding = new Thickness(14, 4, 14, 4);
            emptySearchText.VerticalAlignment = VerticalAlignment.Top;
            emptySearchText.HorizontalAlignment = HorizontalAlignment.Center;

            var progressPanel = new StackPanel {
                Margin = new Thickness(0, 6, 10, 6),
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Bottom,
                Spacing = 12.0
            };
            Grid.SetRow(progressPanel, 2);
            rootGrid.Children.Add(progressPanel);
            progressPanel.Bind(Visual.IsVisibleProperty, new Binding("ViewModel.IsProgressBarVisible"));

            var progressTitle = new TextBlock();
            progressPanel.Children.Add(progressTitle);
            progressTitle.Bind(TextBlock.TextProperty, new Binding("ViewModel.ProgressBarTitle"));
            progressTitle.HorizontalAlignment = HorizontalAlignment.Center;

            progressPanel.Children.Add(new ProgressBar {
                IsIndeterminate = true,
                Width = 170.0,
                Height = 4.0,
                CornerRadius = new CornerRadius(4, 4, 4, 4),
                Foreground = new ImmutableSolidColorBrush(4287016958u),
                Background = new ImmutableSolidColorBrush(4283860189u)
            });

            NameScope.SetNameScope(view, nameScope);
            nameScope.Complete();
        }
    }
}
