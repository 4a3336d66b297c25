/*
 * Adds INotifyDataErrorInfo support to view models. Errors live in a dictionary keyed by property
 * name, and each entry usually holds an error message and a help message. ProcessValidationResult
 * replaces a property's entry from a validation result, raises ErrorsChanged, raises HasErrors
 * only when it flips, and notifies a matching tooltip property. GetSimpleErrorTooltip turns an
 * entry into an ErrorToolTip control.
 */
using System.Collections;
using System.ComponentModel;

using ConfigurationEditor.Application.Services;
using ConfigurationEditor.Infrastructure.Properties;
using EditorModule.MessageSystem;
using Avalonia;
using Avalonia.Layout;
using ConfigurationEditor.Infrastructure.Adapters.Extensions;

namespace ConfigurationEditor.Infrastructure.Adapters.ViewModels.Base
{
    internal class ValidationViewModel : BaseViewModel, INotifyDataErrorInfo
    {
        protected readonly IValidationService _validationService;
        protected readonly Dictionary<string, List<string>> _errors = [];
        protected bool _hasNotifiedErrorDetected;

        protected ValidationViewModel(IValidationService validationService, IErrorChannel errorChannel) : base(errorChannel)
        {
            _validationService = validationService;
        }
        /// <summary>
        /// Any key counts, even one whose list a custom handler left empty.
        /// </summary>
        public virtual bool HasErrors => _errors.Count > 0;

        public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;

        public IEnumerable GetErrors(string? propertyName)
        {
            // Null or unknown names get an empty array rather than null.
            if (propertyName is null || !_errors.TryGetValue(propertyName, out List<string>? errors))
                return Array.Empty<string>();

            return errors;
        }

        protected void OnErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        protected virtual ParameterValidationResult ProcessValidationResult(ParameterValidationResult result, string propertyName,
            Action<ParameterValidationResult, IDictionary<string, List<string>>, string>? customErrorHandler = null)
        {
            var hadErrors = HasErrors;
            // The old entry is removed first, so a successful result clears earlier errors for
            // this property.
            _errors.Remove(propertyName);

            if (customErrorHandler is not null)
            {
                customErrorHandler(result, _errors, propertyName);
            }
            else if (!result.IsSuccess && !string.IsNullOrEmpty(result.ErrorMessage))
            {
                // The default path stores two items, the message and then the help text, using an
                // empty string when help is missing. A failure without a message records nothing.
                _errors[propertyName] = [result.ErrorMessage!, result.HelpMessage ?? string.Empty];
            }

            var nowHasErrors = HasErrors;
            OnErrorsChanged(propertyName);
            if (hadErrors != nowHasErrors)
                OnPropertyChanged(nameof(HasErrors));

            // For a property named PortInput, this raises PropertyChanged for PortErrorTooltip;
            // names without Input are raised unchanged.
            var name = propertyName.Replace("Input", "ErrorTooltip");
            OnPropertyChanged(name);
            return result;
        }

        protected object? GetSimpleErrorTooltip(string propertyName)
        {
            if (_errors.TryGetValue(propertyName, out List<string>? errors))
            {
                // Width scales at 10 units per character of the first entry, with 248 as the
                // floor. A 30-character message gives 300, and a 20-character one gives 248.
                var widthPerChar = 10.0;
                var minWidth = 248.0;

                if (errors.Count == 2 && errors[0] != null && errors[1] != null)
                {
                    return ToolTipExtensions.CreateErrorToolTip(
                        title: errors[0]!,
                        errorMessage: errors[1],
                        width: Math.Max(errors[0]!.Length * widthPerChar, minWidth),
                        verticalAlignment: VerticalAlignment.Center);
                }
                else
                {
                    // Entries of another shape, such as those from a custom handler, show only
                    // their first item; an empty list gives an empty title.
                    var first = errors.FirstOrDefault() ?? string.Empty;
                    return ToolTipExtensions.CreateErrorToolTip(
                        title: first,
                        helpText: null,
                        width: Math.Max(first.Length * widthPerChar, minWidth),
                        verticalAlignment: VerticalAlignment.Center);
                }
            }
            return null;
        }
    }
}
