/*
 * Gives loadable view-model factories a shared create-then-load sequence. A subclass only
 * implements CreateViewModel, and Create turns that empty instance into one filled from an
 * aggregate.
 */
using ConfigurationEditor.Application.Domain;
using ConfigurationEditor.Infrastructure.Adapters.ViewModels;

namespace ConfigurationEditor.Infrastructure.Adapters.ViewModelFactories;

/// <summary>
/// Базовая фабрика для загружаемых ViewModel.
/// </summary>
/// <typeparam name="TModel">Тип model.</typeparam>
/// <typeparam name="TViewModel">Тип ViewModel.</typeparam>
internal abstract class ViewModelFactoryBase<TModel, TViewModel>
    where TModel : IAggregate
    where TViewModel : ILoadableViewModel<TModel>
{
    /// <summary>
    /// Создать экземпляр ViewModel.
    /// </summary>
    /// <returns>Экземпляр ViewModel.</returns>
    public abstract TViewModel CreateViewModel();

    /// <summary>
    /// Создать и загрузить ViewModel с моделью.
    /// </summary>
    /// <param name="model">Модель.</param>
    /// <returns>Новый экземпляр ViewModel, загруженный из модели.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="model"/> имеет значение <see langword="null"/>.</exception>
    public TViewModel Create(TModel model)
    {
        // The check runs before construction, so a null model never produces a view model at all.
        ArgumentNullException.ThrowIfNull(model);

        var viewModel = CreateViewModel();
        // Load runs only after construction, so a subclass's CreateViewModel must not depend on
        // model data.
        viewModel.Load(model);

        return viewModel;
    }
}
