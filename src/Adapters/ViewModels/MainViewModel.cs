/*
 * Drives the main window's left panel, which starts on the device connection view model and
 * switches to an IP assignment view model when that one requests it, with a callback that switches
 * back.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;

namespace ConfigurationEditor.Infrastructure.Adapters.ViewModels
{
    /// <summary>
    /// Главное окно программы
    /// </summary>
    internal class MainViewModel : ObservableObject
    {
        private readonly IViewModelFactory _viewModelFactory;
        private ObservableObject _activeLeftViewModel;

        public MainViewModel(
            IViewModelFactory viewModelFactory)
        {

            _viewModelFactory = viewModelFactory;

            DeviceConnectionViewModel = _viewModelFactory.Create<DeviceConnectionViewModel>();
            _activeLeftViewModel = DeviceConnectionViewModel;

            // Each navigation creates a new AssignIpAddressViewModel from the factory; its
            // NavigateBack restores the same DeviceConnectionViewModel instance.
            DeviceConnectionViewModel.NavigateToAssignIp = () =>
            {
                var viewModel = _viewModelFactory.Create<AssignIpAddressViewModel>();
                viewModel.NavigateBack = () => ActiveLeftViewModel = DeviceConnectionViewModel;
                ActiveLeftViewModel = viewModel;
            };
        }


        public DeviceConnectionViewModel DeviceConnectionViewModel { get; }

        public ObservableObject ActiveLeftViewModel
        {
            get => _activeLeftViewModel;
            private set
            {              
                // The outgoing view model is disposed if it implements IDisposable before the new
                // one is stored and the change is raised.
                if (_activeLeftViewModel is IDisposable d)
                {
                    d.Dispose();
                }
                SetProperty(ref _activeLeftViewModel, value);
            }
        }

    }
}
