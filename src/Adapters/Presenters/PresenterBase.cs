/*
 * Shared base for editor tabs that each show one aggregate; it keeps the tab in step with the
 * controller and the view model for the component whose id equals UniqueId. Controller events for
 * that id reload the view model, refresh its snapshot or mark it modified. View-model changes to
 * IsModified or Title rewrite the tab title, adding an asterisk for unsaved work. Subscriptions
 * made in the constructor are removed in OnClose; until then the controller's events keep this tab
 * referenced.
 */
using ConfigurationEditor.Application.Controllers;
using ConfigurationEditor.Application.Domain;
using ConfigurationEditor.Infrastructure.Adapters.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using EditorModule.MessageSystem;

namespace ConfigurationEditor.Infrastructure.Adapters.Presenters;

/// <summary>
/// Базовый презентер визуального представления.
/// </summary>
/// <typeparam name="TModel">Тип модели.</typeparam>
/// <typeparam name="TViewModel">Тип ViewModel.</typeparam>
/// <typeparam name="TController">Тип контроллера.</typeparam>
internal abstract class PresenterBase<TModel, TViewModel, TController> : TabDocument
    where TModel : class, IAggregate, IDisposable
    where TViewModel : EditorViewModelBase<TModel, TController>
    where TController : IDomainController
{
    protected readonly TViewModel _viewModel;
    protected readonly TController _controller;

    protected PresenterBase(Guid componentUId, TViewModel viewModel, TController controller)
        : base(componentUId)
    {
        _viewModel = viewModel;
        _controller = controller;

        // Controller events carry only a component id, so each handler first compares it with
        // UniqueId and ignores every other component.
        _controller.ComponentSaved += OnComponentSaved;
        _controller.ComponentRenamed += OnComponentRenamed;
        _controller.ComponentLoaded += OnComponentLoaded;
        _viewModel.PropertyChanged += OnViewModelPropertyChanged;

        // The initial title is copied without an asterisk and gains one only when a later
        // IsModified or Title change triggers UpdateTitle.
        Title = _viewModel.Title;
        Context = viewModel;
    }

    /// <inheritdoc/>
    public override bool IsModified() => _viewModel.IsModified;

    private void OnComponentSaved(Guid componentId)
    {
        if (componentId != UniqueId)
        {
            return;
        }

        var model = GetModelFromController(componentId);

        if (model is not null)
        {
            // The snapshot is refreshed from the saved model before MarkModified is called, and
            // nothing happens if the controller no longer finds the model.
            _viewModel.UpdateSnapshot(model);
            _viewModel.MarkModified();
        }
    }

    private void OnComponentLoaded(Guid componentId)
    {
        if (componentId != UniqueId)
        {
            return;
        }

        var model = GetModelFromController(componentId);
        
        if (model is not null)
        {
            // A reloaded model replaces the view model's contents through Load, the same call the
            // factory uses for a new tab.
            _viewModel.Load(model);
        }
    }

    private void OnComponentRenamed(Guid componentId)
    {
        if (componentId != UniqueId)
        {
            return;
        }

        _viewModel.MarkModified();
    }

    private void OnViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (ShouldUpdateTitle(e.PropertyName))
        {
            UpdateTitle();
        }
    }

    protected virtual bool ShouldUpdateTitle(string? propertyName) =>
        propertyName == nameof(EditorViewModelBase<TModel, TController>.IsModified) ||
        propertyName == nameof(EditorViewModelBase<TModel, TController>.Title);

    private void UpdateTitle()
    {
        // For example, Title "Device 1" with IsModified true gives "Device 1*", and the title
        // returns to "Device 1" once IsModified is false.
        Title = IsModified() ? $"{_viewModel.Title}*" : _viewModel.Title;
    }

    /// <inheritdoc/>
    public override bool OnClose()
    {
        _controller.ComponentSaved -= OnComponentSaved;
        _controller.ComponentRenamed -= OnComponentRenamed;
        _controller.ComponentLoaded -= OnComponentLoaded;
        _viewModel.PropertyChanged -= OnViewModelPropertyChanged;

        (_viewModel as IClosable)?.OnClosing();
        return base.OnClose();
    }

    /// <summary>
    /// Получить модель из контроллера.
    /// </summary>
    /// <param name="componentId">Идентификатор модели.</param>
    /// <returns>Модель.</returns>
    protected abstract TModel? GetModelFromController(Guid componentId);
}
