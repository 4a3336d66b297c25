/*
 * Base for editor tabs that track one component. The constructor subscribes to the controller's
 * saved, renamed and loaded events and to the view model's PropertyChanged. Each controller
 * handler ignores ids other than UniqueId and, where needed, fetches the model through the
 * abstract GetModelFromController. Title changes on the view model are mirrored into the tab
 * title, with a trailing asterisk when modified. OnClose must run to remove these subscriptions;
 * otherwise the controller keeps the presenter and view model reachable through its event
 * handlers.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ConfigurationEditor.Application.Controllers;
using ConfigurationEditor.Application.Domain;
using ConfigurationEditor.Infrastructure.Adapters.ViewModels.Base;
using EditorModule.MessageSystem;

namespace ConfigurationEditor.Infrastructure.Adapters.Presenters
{
    /// <summary>
    /// Базовый класс для всех презентеров.
    /// Управляет документами редактирования и синхронизацией с моделями.
    /// </summary>
    internal abstract class PresenterBase<TModel, TViewModel, TController> : TabDocument
    where TModel : class, IAggregate, IDisposable
    where TViewModel : EditorViewModelBase<TModel, TController>
    where TController : IDomainController
    {
        protected readonly TViewModel _viewModel;
        protected readonly TController _controller;

        protected PresenterBase(Guid componentUId, TViewModel viewModel, TController controller) : base(componentUId)
        {
            _viewModel = viewModel;
            _controller = controller;

            _controller.ComponentSaved += OnComponentSaved;
            _controller.ComponentRenamed += OnComponentRenamed;
            _controller.ComponentLoaded += OnComponentLoaded;

            _viewModel.PropertyChanged += OnViewModelPropertyChanged;

            Title = _viewModel.Title;
            // The view model itself is the data context bound by the view.
            Context = viewModel;
        }

        public override bool IsModified() => _viewModel.IsModified;

        private void OnComponentSaved(Guid componentId)
        {
            if (componentId != UniqueId) return;

            // After a save, the snapshot is retaken from the saved model, so MarkModified compares
            // the current state with what was just stored.
            var updatedModel = GetModelFromController(componentId);
            if (updatedModel is not null)
            {
                _viewModel.UpdateSnapshot(updatedModel);
                _viewModel.MarkModified();
            }
        }

        private void OnComponentLoaded(Guid componentId)
        {
            if (componentId != UniqueId) return;

            var updatedModel = GetModelFromController(componentId);
            if (updatedModel is not null)
            {
                // Load replaces both the model and the snapshot in the view model.
                _viewModel.Load(updatedModel);
            }
        }

        private void OnComponentRenamed(Guid componentId)
        {
            if (componentId != UniqueId) return;

            // Renaming only recomputes the modified flag; the snapshot is kept.
            _viewModel.MarkModified();
        }

        private void OnViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (ShouldUpdateTitle(e.PropertyName))
            {
                UpdateTitle();
            }
        }

        protected virtual bool ShouldUpdateTitle(string? propertyName)
        {
            return propertyName == nameof(EditorViewModelBase<TModel, TController>.IsModified) ||
                   propertyName == nameof(EditorViewModelBase<TModel, TController>.Title);
        }

        private void UpdateTitle()
        {
            // For a modified view model titled Pump1, the tab shows Pump1*.
            Title = IsModified() ? $"{_viewModel.Title}*" : _viewModel.Title;
        }

        public override bool OnClose()
        {
            // Handlers are detached before the view model closes, so no late event reaches a view
            // model whose snapshot has already been disposed.
            _controller.ComponentSaved -= OnComponentSaved;
            _controller.ComponentRenamed -= OnComponentRenamed;
            _controller.ComponentLoaded -= OnComponentLoaded;

            _viewModel.PropertyChanged -= OnViewModelPropertyChanged;

            (_viewModel as IClosable)?.OnClosing();

            return base.OnClose();
        }

        protected abstract TModel? GetModelFromController(Guid componentId);
    }
}
