/*
 * Template for view model factories. Subclasses only construct a view model; Create adds the null
 * check and loads the model before returning it.
 */
using ConfigurationEditor.Application.Domain;
using ConfigurationEditor.Infrastructure.Adapters.ViewModels.Base;

namespace ConfigurationEditor.Infrastructure.Adapters.ViewModelFactories;

/// <summary>
/// Базовый класс для фабрик ViewModel и Model.
/// </summary>
internal abstract class ViewModelFactoryBase<TModel, TViewModel>
    where TModel : IAggregate
    where TViewModel : ILoadableViewModel<TModel>
{
    public abstract TViewModel CreateViewModel();

    public TViewModel Create(TModel model)
    {
        // The check runs first, so a null model never causes a view model to be built.
        ArgumentNullException.ThrowIfNull(model, nameof(model));

        var viewModel = CreateViewModel();
        viewModel.Load(model);

        return viewModel;
    }
}
