using CommunityToolkit.Mvvm.ComponentModel;
using EditorModule.MessageSystem;
using System;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace ConfigurationEditor.Infrastructure.Adapters.ViewModels.Base
{
    /// <summary>
    /// Base for view models that send exceptions to the error channel instead of letting them
    /// propagate.
    /// </summary>
    internal class BaseViewModel : ObservableObject, IClosable
    {
        protected readonly IErrorChannel _errorChannel;

        public BaseViewModel(IErrorChannel errorChannel)
        {
            _errorChannel = errorChannel;
        }

        /// <summary>
        /// Безопасный вызов 
        /// </summary>
        /// <param name="action"></param>
        protected void TryCatch(Action action)
        {
            try
            {
                action.Invoke();
            }
            catch (Exception ex)
            {
                // The exception is sent to the channel and not rethrown, so the caller carries on.
                _errorChannel.Send(ex);
            }
        }

        /// <summary>
        /// Безопасный вызов
        /// </summary>
        /// <param name="func"></param>
        /// <returns></returns>
        protected T? TryCatch<T>(Func<T> func)
        {
            try
            {
                return func.Invoke();
            }
            catch (Exception ex)
            {
                _errorChannel.Send(ex);
                // On failure this returns default: null for reference types, zero or false for
                // value types. Callers cannot tell a failure from a genuine default result.
                return default;
            }
        }

        /// <summary>
        /// Безопасный вызов для задачи
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        protected async Task TryCatchAsync(Func<Task> action)
        {
            try
            {
                // Awaiting inside the try catches both exceptions thrown synchronously by action
                // and faults of the returned task.
                await action.Invoke();
            }
            catch (Exception ex)
            {
                // Here the result of Send is awaited; the synchronous overloads call it without
                // waiting.
                await _errorChannel.Send(ex);
            }
        }

        /// <summary>
        /// Безопасный вызов для задачи
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="action"></param>
        /// <returns></returns>
        protected async Task<T?> TryCatchAsync<T>(Func<Task<T?>> action)
        {
            try
            {
                return await action.Invoke();
            }
            catch (Exception ex)
            {
                await _errorChannel.Send(ex);
                return default;
            }
        }

        /// <summary>
        /// Прокидывание события закрытия страницы в DomainController через реализацию интерфейса IClosable
        /// </summary>
        public virtual void OnClosing()
        {

        }
    }
}
