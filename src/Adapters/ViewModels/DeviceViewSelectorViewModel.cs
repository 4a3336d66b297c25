/*
 * Switches a device window between the parameter tree and a connection-setup view. Choosing an
 * entry in ViewSelectors runs the generated change hook, which picks the child view model to show.
 * The connection-setup view model is built on first choice, reused afterwards, and passed the
 * closing call.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using ConfigurationEditor.Infrastructure.Adapters.Presenters;
using ConfigurationEditor.Infrastructure.Adapters.ViewModelFactories;
using ConfigurationEditor.Infrastructure.Adapters.ViewModels.Base;
using ConfigurationEditor.Infrastructure.Properties;

namespace ConfigurationEditor.Infrastructure.Adapters.ViewModels;

internal sealed partial class DeviceViewSelectorViewModel : ObservableObject, IClosable
{
   private readonly DeviceParametersPresenter _presenter;
   private readonly ConnectionSetupViewModelFactory _connectionSetupFactory;
   /// <summary>
   /// Null until the connection-setup entry is first chosen; until then OnClosing forwards nothing.
   /// </summary>
   private ConnectionSetupViewModel? _connectionSetupViewModel;

   public ObservableCollection<ViewSelector> ViewSelectors { get; } =
      new(new[]
      {
         new ViewSelector(ViewSelectorId.Tree, Resources.ParameterTreeTitle),
         new ViewSelector(ViewSelectorId.ConnectionSetup, Resources.ConnectionSetupViewTitle)
      });

   [ObservableProperty]
   private ViewSelector? _selectedViewSelector;

   [ObservableProperty]
   private object? _activeChildViewModel;

   public DeviceViewSelectorViewModel(
      DeviceParametersPresenter presenter,
      ConnectionSetupViewModelFactory connectionSetupFactory)
   {
      _presenter = presenter;
      _connectionSetupFactory = connectionSetupFactory;

      // Setting the selector already runs the change hook, which makes the presenter active.
      SelectedViewSelector = ViewSelectors[0];
      ActiveChildViewModel = _presenter;
   }

   private void UpdateActiveChildViewModel()
   {
      // A null selection or an unlisted id shows no child view.
      ActiveChildViewModel = SelectedViewSelector?.Id switch
      {
         ViewSelectorId.Tree => _presenter,
         ViewSelectorId.ConnectionSetup => _connectionSetupViewModel ??= _connectionSetupFactory.Create(_presenter.UniqueId),
         _ => null
      };
   }

   partial void OnSelectedViewSelectorChanged(ViewSelector? value)
   {
      UpdateActiveChildViewModel();
   }

   public void OnClosing()
   {
      _connectionSetupViewModel?.OnClosing();
   }
}
