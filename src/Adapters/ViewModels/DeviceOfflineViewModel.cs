/*
 * Presents a tree of offline device templates (category, device, firmware version) read from
 * IDeviceOfflineInfoService, with search filtering, match highlighting, expand and collapse, and
 * adding a chosen version as an offline device through DeviceController. The constructor starts
 * LoadData on the thread pool. LoadData reads the file info, builds the full tree into _allNodes,
 * and posts UpdateNodes to the UI thread, which derives the visible Nodes from _allNodes and
 * SearchText. Each SearchText change reruns UpdateNodes, which reuses the same node objects and
 * swaps only their SubNodes. Selecting a version node produces a DeviceInfoViewModel for the
 * details pane, and a version node's add command routes back into AddDevice.
 */
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ConfigurationEditor.Application.Controllers;
using ConfigurationEditor.Application.Services.DeviceOfflineInfo;
using ConfigurationEditor.DeviceCommunication;
using ConfigurationEditor.Infrastructure.Adapters.ViewModels.Base;
using ConfigurationEditor.Infrastructure.Properties;
using EditorModule.MessageSystem;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace ConfigurationEditor.Infrastructure.Adapters.ViewModels
{
    internal partial class DeviceOfflineViewModel : BaseViewModel
    {
        /// <summary>
        /// Full unfiltered tree built by CreateNodes; UpdateNodes only reads it.
        /// </summary>
        private ObservableCollection<DeviceOfflineNode> _allNodes = new();
        /// <summary>
        /// Filtered tree currently bound to the view; it is replaced as a whole through Nodes.
        /// </summary>
        private ObservableCollection<DeviceOfflineNode> _nodes = new();
        private readonly IDeviceOfflineInfoService _offlineService;
        private string _searchText = string.Empty;
        private DeviceInfoViewModel? _selectedDevice;
        private readonly DeviceController _controller;

        /// <summary>
        /// Последний выбранный в дереве узел
        /// </summary>
        public DeviceOfflineNode? LastSelectedNode { get; set; }

        [ObservableProperty]
        private DeviceOfflineNode? _selectedNode;

        [ObservableProperty]
        private bool _isSearchVisible;

        /// <summary>
        /// Точка входа
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="offlineService"></param>
        /// <param name="errorChannel"></param>
        public DeviceOfflineViewModel(IDomainController controller, IDeviceOfflineInfoService offlineService, IErrorChannel errorChannel) : base(errorChannel)
        {
            _offlineService = offlineService;
            // The direct cast throws InvalidCastException if the controller passed in is not a
            // DeviceController.
            _controller = (DeviceController)controller;

            StatusText = string.Empty;
            // The assignment expression sets IsBusy and passes true, so the view shows the loading
            // status until UpdateNodes sets Ready.
            UpdateStatus(IsBusy = true, Resources.DeviceOfflineStateLoading);
            // Loading runs on the thread pool; its result reaches the UI only through the
            // Dispatcher post at the end of LoadData.
            Task.Run(LoadData);
        }

        /// <summary>
        /// Добавление выбранного устройства
        /// </summary>
        /// <param name="devInfo"></param>
        public void AddDevice(DeviceInfo devInfo)
        {
            // IsBusy is set before the background work starts, so a second add request made while
            // one is in flight, or while loading, returns at once.
            if (IsBusy) return;
            IsBusy = true;

            Task.Run(() =>
            {
                // Status changes are posted to the UI thread because this body runs on the thread
                // pool.
                Dispatcher.UIThread.Post(() => UpdateStatus(IsBusy = true, Resources.DeviceOfflineStateAdding));

                try
                {
                    // A null result adds nothing but still falls through to finally, so the status
                    // returns to Ready.
                    var deviceParams = _offlineService.ReadDeviceParameters(devInfo.PrgFilePath);

                    if (deviceParams is not null)
                    {
                        // Name and firmware from the selected tree entry overwrite the values read
                        // from the file before the device is added.
                        deviceParams.DeviceName = devInfo.Name;
                        deviceParams.FirmwareVersion = devInfo.FirmwareVersion;

                        _controller.AddOfflineDevice(deviceParams, devInfo.Name); 
                    }
                }
                catch (Exception ex)
                {
                    // Failures go to the error channel instead of escaping the background task;
                    // the task returned by Send is not awaited here.
                    _errorChannel.Send(ex);
                }
                finally
                {
                    // Blocks this pool thread for 300 ms, so the adding status stays visible at
                    // least that long before Ready is posted.
                    Task.Delay(300).Wait();
                    Dispatcher.UIThread.Post(() => UpdateStatus(IsBusy = false, Resources.DeviceOfflineStateReady));
                }              
            });
        }

        /// <summary>
        /// Асинхронная загрузка данных
        /// </summary>
        private void LoadData()
        {
            // Reading and building the tree happen off the UI thread; only UpdateNodes is posted
            // to it.
            var list = _offlineService.ReadFileInfo();

            CreateNodes(list);

            // Holds the loading status for at least 300 ms before the tree is shown.
            Task.Delay(300).Wait();
            Dispatcher.UIThread.Post(UpdateNodes);
        }

        /// <summary>
        /// Формируем структуру узлов
        /// </summary>
        /// <param name="deviceCategories"></param>
        private void CreateNodes(List<DeviceOfflineInfoService.DeviceCategory>? deviceCategories)
        {
            // Selection is reset because the old nodes are discarded by the rebuild.
            SelectedDevice = null;
            LastSelectedNode = null;
            _allNodes = new();
            // Built apart and published at the end, so a search on the UI thread never walks a
            // list that is still being filled.
            var allNodes = new ObservableCollection<DeviceOfflineNode>();

            // On a null list the tree stays empty; LoadData still posts UpdateNodes, so the status
            // becomes Ready and IsDevices is false.
            if (deviceCategories == null)
                return;

            foreach (var category in deviceCategories)
            {
                var categoryChildren = new ObservableCollection<DeviceOfflineNode>();

                foreach (var device in category.DeviceNames)
                {
                    var deviceChildren = new ObservableCollection<DeviceOfflineNode>();

                    foreach (var version in device.DeviceVersions)
                    {
                        var versionChildren = new ObservableCollection<DeviceOfflineNode>();

                        // Only version nodes carry DeviceInfo and the add action, so only they can
                        // be selected as a device or added.
                        var versionNode = new DeviceOfflineNode(version.FirmwareVersion, versionChildren)
                        {
                            DeviceInfo = version,
                            AddDeviceAction = AddDevice
                        };

                        deviceChildren.Add(versionNode);
                    }

                    // Devices without versions and categories without devices are dropped, so
                    // every kept branch ends in at least one version node.
                    if (deviceChildren.Count > 0)                   
                        categoryChildren.Add(new DeviceOfflineNode(device.Name, deviceChildren));                    
                }

                if (categoryChildren.Count > 0)
                {
                    var categoryNode = new DeviceOfflineNode(category.Name, categoryChildren);

                    // If a search is already active when loading finishes, categories start
                    // expanded.
                    if (!string.IsNullOrEmpty(SearchText))
                        categoryNode.IsExpanded = true;

                    allNodes.Add(categoryNode);
                }
            }
            _allNodes = allNodes;
        }

        /// <summary>
        /// Filters only the device level against SearchText, case-insensitively. Category titles
        /// are never matched, and a matching device always shows all its versions. A category with
        /// no matching device is hidden. Node objects are reused: SubNodes changes, while Children
        /// always keeps the full list.
        /// </summary>
        private void UpdateNodes()
        {
            var nodes = new ObservableCollection<DeviceOfflineNode>();

            foreach (var category in _allNodes)
            {
                if (category.Children is null) continue;
                var categoryChildren = new ObservableCollection<DeviceOfflineNode>();
                foreach (var device in category.Children)
                {
                    if (!string.IsNullOrEmpty(SearchText))
                    {
                        // For SearchText "ab", a device titled "XABY" matches and one titled "XY"
                        // is skipped; a skipped device gets back the expand state it had before
                        // the search.
                        if (!device.Title.Contains(SearchText, StringComparison.OrdinalIgnoreCase))
                        {
                            device.RestoreExpandState();
                            continue;
                        }
                        // Records the device's pre-search expand state once; later keystrokes in
                        // the same search keep that first saved value.
                        device.StoreExpandState();
                    }

                    else
                        device.RestoreExpandState();

                    // A device's visible children are always its full version list, whatever the
                    // search.
                    device.SubNodes = device.Children;
                    // Passing the search text drops the node's cached highlight, so its title is
                    // rebuilt around the new match.
                    device.SearchText = SearchText;
                    categoryChildren.Add(device);
                }
                if (categoryChildren.Count > 0)
                {
                    // Only the category's SubNodes shrink to the matching devices; its Children
                    // still holds every device for the next filter pass.
                    category.SubNodes = categoryChildren;
                    nodes.Add(category);
                    // While searching, a shown category is forced open with its previous state
                    // saved, and clearing the search restores that state; a category hidden by the
                    // search reaches neither call.
                    if (!string.IsNullOrEmpty(SearchText))
                        category.StoreExpandState(true);
                    else
                        category.RestoreExpandState();
                }
            }

            // Every rebuild of the filtered tree ends in the Ready status, which is also how the
            // initial loading state ends.
            UpdateStatus(false, Resources.DeviceOfflineStateReady);
            // Publishing a new collection through Nodes raises change notices for the tree and for
            // IsDevices, IsBusy and StatusText.
            Nodes = nodes;
        }

        /// <summary>
        /// IsBusy and StatusText are plain properties, so their change notifications are raised
        /// here by hand.
        /// </summary>
        private void UpdateStatus(bool busy, string status)
        {
            IsBusy = busy;
            StatusText = status;
            OnPropertyChanged(nameof(IsBusy));
            OnPropertyChanged(nameof(StatusText));
        }

        [RelayCommand]
        private void ToggleSearch()
        {
            // Hiding the search box clears the text first, which reruns UpdateNodes and shows the
            // full tree again.
            if (IsSearchVisible) SearchText = string.Empty;
            IsSearchVisible = !IsSearchVisible;
        }

        /// <summary>
        /// Обработчик изменения текста поиска
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set
            {
                if (SetProperty(ref _searchText, value))
                {
                    // Each change refilters synchronously on the caller's thread.
                    UpdateNodes();
                }
            }
        }

        [RelayCommand]
        private void ClearSearch()
        {
            SearchText = string.Empty;
        }

        [RelayCommand]
        public void ExpandAll() => SetExpandedAll(true);

        [RelayCommand]
        public void CollapseAll() => SetExpandedAll(false);

        /// <summary>
        /// Walks SubNodes, the visible branch, so devices hidden by the current search are not
        /// touched.
        /// </summary>
        private void SetExpandedAll(bool expanded)
        {
            void SetRecursive(DeviceOfflineNode node, bool value)
            {
                node.IsExpanded = value;
                if (node.SubNodes != null)
                    foreach (var child in node.SubNodes)
                        SetRecursive(child, value);
            }

            foreach (var node in Nodes)
                SetRecursive(node, expanded);
        }

        /// <summary>
        /// Показывать дерево устройств
        /// </summary>
        public bool IsDevices => _nodes.Count > 0;

        public ObservableCollection<DeviceOfflineNode> Nodes
        {
            get => _nodes;
            set
            {
                // The extra notifications cover IsBusy and StatusText, which have no notifying
                // setters.
                if (SetProperty(ref _nodes, value))
                {
                    OnPropertyChanged(nameof(IsDevices));
                    OnPropertyChanged(nameof(IsBusy));
                    OnPropertyChanged(nameof(StatusText));
                }
            }
        }

        public DeviceInfoViewModel? SelectedDevice
        {
            get => _selectedDevice;
            set => SetProperty(ref _selectedDevice, value);
        }

        public bool IsBusy { get; set; }

        public string StatusText { get; set; }

        /// <summary>
        /// Called by the generated SelectedNode setter; it moves the IsSelected highlight from the
        /// previous node to the new one.
        /// </summary>
        partial void OnSelectedNodeChanged(DeviceOfflineNode? value)
        {
            if (LastSelectedNode != null)
            {
                LastSelectedNode.IsSelected = false;
                LastSelectedNode = null;
            }

            if (value?.DeviceInfo != null)
            {
                // The same DeviceInfo serves as both the online and the template source, so the
                // details pane shows name and firmware together with the template image and texts.
                var device = new DeviceInfoViewModel(value.DeviceInfo);
                device.EnrichWithTemplateDevice(value.DeviceInfo);
                SelectedDevice = device;
                value.IsSelected = true;
                LastSelectedNode = value;
            }
            else
            {
                // Category and device nodes have no DeviceInfo, so they show a placeholder whose
                // IsPlaceholder is true.
                SelectedDevice = new DeviceInfoViewModel();
            }
        }

        public static readonly DeviceInfoViewModel EmptyDevice = new();

    }

    internal partial class DeviceOfflineNode : ObservableObject
    {
        /// <summary>
        /// Background for matched text, created once and shared by all nodes.
        /// </summary>
        private static readonly IBrush HighlightBrush = new SolidColorBrush(Color.Parse("#1E4898"));

        [ObservableProperty]
        private bool _isExpanded;

        [ObservableProperty]
        private bool _isSelected;

        /// <summary>
        /// Cache for HighlightedNameInlines; null means it is rebuilt on the next read.
        /// </summary>
        private InlineCollection? _highlightedNameInlines = null;

        public DeviceInfo? DeviceInfo { get; set; }

        /// <summary>
        /// Full child list fixed at construction; SubNodes is the list actually shown, set by
        /// UpdateNodes, and version nodes leave it null.
        /// </summary>
        public ObservableCollection<DeviceOfflineNode>? Children { get; }
        public ObservableCollection<DeviceOfflineNode>? SubNodes { get; set; }
        public string Title { get; }

        public ICommand AddDeviceCommand { get; }
        public Action<DeviceInfo>? AddDeviceAction { get; set; }

        private string _searchText = string.Empty;
        public string SearchText
        {
            get => _searchText;
            set
            {
                if (_searchText != value)
                {
                    // Dropping the cache before raising HighlightedNameInlines makes the view
                    // fetch freshly built inlines.
                    _highlightedNameInlines =  null;
                    _searchText = value;
                    OnPropertyChanged(nameof(SearchText));
                    OnPropertyChanged(nameof(HighlightedNameInlines));
                }
            }
        }
        
        /// <summary>
        /// Подсветка совпадения в тексте
        /// </summary>
        public InlineCollection HighlightedNameInlines
        {
            get
            {
                // Built lazily on the first read after a search change.
                if (_highlightedNameInlines is null)
                    _highlightedNameInlines = BuildHighlightedInlines();

                return _highlightedNameInlines;
            }
        }

        /// <summary>
        /// Expand state saved before a search; null means nothing is saved, and that is what lets
        /// only the first save count.
        /// </summary>
        private bool? _expandedStorage;
         
        /// <summary>
        /// Сохранение состояния узла
        /// </summary>
        /// <param name="newState"></param>
        public void StoreExpandState(bool? newState = null)
        {
            // For a collapsed category, the first call with true saves false and expands it;
            // further calls during the search change nothing; RestoreExpandState then sets false
            // and clears the saved value.
            if (!_expandedStorage.HasValue)
            {
                _expandedStorage = IsExpanded;
                if (newState.HasValue)
                    IsExpanded = newState.Value;
            }
        }

        /// <summary>
        /// Восстановление состояния узла
        /// </summary>
        public void RestoreExpandState()
        {
            if (_expandedStorage.HasValue)
            {
                IsExpanded = _expandedStorage.Value;
                _expandedStorage = null;
            }
        }


        public DeviceOfflineNode(string title, ObservableCollection<DeviceOfflineNode> children)
        {
            Title = title;
            Children = children;
            // The command can always execute but acts only when the node has both DeviceInfo and
            // an add action, which CreateNodes gives to version nodes only.
            AddDeviceCommand = new RelayCommand(() =>
            {
                if (AddDeviceAction != null && DeviceInfo != null)
                    AddDeviceAction?.Invoke(DeviceInfo);

            }, () => true);
        }

        /// <summary>
        /// Формирование подсвеченного текста узла
        /// </summary>
        /// <returns></returns>
        private InlineCollection BuildHighlightedInlines()
        {
            var inlines = new InlineCollection();

            if (string.IsNullOrEmpty(_searchText))
            {
                inlines.Add(new Run(Title));
            }
            else
            {
                var text = Title;
                // Matching uses lowercased copies, while the runs take their text from the
                // original Title, so the shown casing is kept.
                var lowerText = text.ToLowerInvariant();
                var search = _searchText.ToLowerInvariant();

                int index = 0;
                while (index < text.Length)
                {
                    // Title "Alpha" with search "ph": match is 2, giving the run "Al", the
                    // highlighted "ph" and index 4; the next search finds nothing, so the run "a"
                    // ends the loop.
                    int match = lowerText.IndexOf(search, index, StringComparison.Ordinal);
                    if (match == -1)
                    {
                        inlines.Add(new Run(text[index..]));
                        break;
                    }

                    if (match > index)
                    {
                        inlines.Add(new Run(text[index..(match)]));
                    }

                    inlines.Add(new Run(text.Substring(match, search.Length))
                    {
                        Background = HighlightBrush,
                        Foreground = Brushes.White,
                        FontWeight = FontWeight.SemiBold
                    });

                    // Searching resumes after the match, so matches never overlap.
                    index = match + search.Length;
                }
            }

            return inlines;
        }

        /// <summary>
        /// Предварительное сворачивание всех вложенных
        /// </summary>
        /// <param name="nodes"></param>
        private void CollapseAll(ObservableCollection<DeviceOfflineNode>? nodes)
        {
            if (nodes == null) return;
            foreach (var node in nodes)
            {
                node.IsExpanded = false;
                // Clearing the saved state means a later RestoreExpandState will not reopen a
                // child collapsed this way.
                node._expandedStorage = null;
                CollapseAll(node.SubNodes);
            }
        }

        /// <summary>
        /// Обработчик разворачивания узла
        /// </summary>
        /// <param name="value"></param>
        partial void OnIsExpandedChanged(bool value)
        {
            // Collapsing a node collapses every visible descendant too, so reopening it shows its
            // children closed.
            if (!value)
                CollapseAll(SubNodes);
        }
    }
}
