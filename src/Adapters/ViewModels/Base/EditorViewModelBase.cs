/*
 * Base for editor view models that hold a live model, a disposable snapshot of it, and the
 * controller. Load and UpdateSnapshot replace the snapshot and dispose the previous one.
 * MarkModified compares the model with the snapshot and raises PropertyChanged for IsModified,
 * which presenters watch to update tab titles. Subclasses react through OnModelLoaded, and
 * OnClosing disposes only the snapshot.
 */
using System;
using ConfigurationEditor.Application.Domain;
using ConfigurationEditor.Application.Properties;
using ConfigurationEditor.Application.Services;
using ConfigurationEditor.Application.Controllers;

using EditorModule.MessageSystem;

namespace ConfigurationEditor.Infrastructure.Adapters.ViewModels.Base
{
    /// <summary>
    /// Базовый класс для всех редакторов.
    /// Управляет загрузкой модели и синхронизацией между ViewModel и Model.
    /// </summary>
    internal abstract class EditorViewModelBase<TModel, TController> : ValidationViewModel, ILoadableViewModel<TModel>
    where TModel : IAggregate, IDisposable
    where TController : IDomainController
    {
        protected TModel _model;
        protected TModel _snapshot;
        protected TController _controller;

        protected EditorViewModelBase(
            TController controller,
            IValidationService validationService,
            IErrorChannel errorChannel) : base(validationService, errorChannel)
        {
            _controller = controller;
        }

        public override void OnClosing()
        {
            _snapshot?.Dispose();
            // Clearing the field lets a later Load or UpdateSnapshot skip disposing the same
            // snapshot twice.
            _snapshot = default;
            base.OnClosing();
        }

        public bool IsLoaded => _model is not null;

        /// <summary>
        /// Empty until a model is loaded.
        /// </summary>
        public string Title => _model?.InstanceName ?? string.Empty;

        public bool IsModified { get; protected set; }

        protected Guid ComponentId => _model?.ComponentUId ?? Guid.Empty;
        public virtual void Load(TModel model)
        {
            ArgumentNullException.ThrowIfNull(model, nameof(model));

            _model = model;
            _snapshot?.Dispose();
            // The cast throws InvalidCastException if GetSnapshot returns a different type; the
            // model reference is stored as given.
            _snapshot = (TModel)model.GetSnapshot();

            OnModelLoaded();
        }

        public virtual void UpdateSnapshot(TModel model)
        {
            ArgumentNullException.ThrowIfNull(model, nameof(model));

            _snapshot?.Dispose();
            _snapshot = (TModel)model.GetSnapshot();
        }

        public virtual void MarkModified()
        {
            // Without a model or a snapshot the flag is false; otherwise it is true whenever
            // CompareWith reports that the two differ.
            if (_model is null || _snapshot is null) IsModified = false;
            else IsModified = !_model.CompareWith(_snapshot);

            // Raised even when the value did not change.
            OnPropertyChanged(nameof(IsModified));
        }

        protected void EnsureModelLoaded()
        {
            if (_model is null)
                throw new InvalidOperationException(ExceptionMessages.ViewModelNotLoaded);
        }

        protected abstract void OnModelLoaded();

        protected abstract void UpdateUIFromModel();
    }
}
