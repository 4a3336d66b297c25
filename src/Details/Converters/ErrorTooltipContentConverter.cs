/*
 * Builds tooltip content from three bound values: the error, a title and help text.
 */
using Avalonia.Data.Converters;
using System.Collections.Generic;
using System.Globalization;

using ConfigurationEditor.Infrastructure.Details.UserControls;

namespace ConfigurationEditor.Infrastructure.Details.Converters;

    /// <summary>
    /// Конвертер для формирования контента ErrorToolTip
    /// </summary>
    public class ErrorTooltipContentConverter : IMultiValueConverter
    {
        public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
        {
            // Fewer than three values gives null, so no tooltip is shown.
            if (values.Count < 3)
                return null;

            var errorTooltip = values[0];
            // A title that is not a string, including an unset binding, falls back to the fixed
            // default title; help text that is not a string simply becomes null.
            var errorTooltipTitle = values[1] as string ?? "Ошибка валидации";
            var errorTooltipHelpText = values[2] as string;

            if (errorTooltip == null)
                return null;

            // Если ErrorTooltip является ErrorToolTip, возвращаем его напрямую
            if (errorTooltip is ErrorToolTip errorControl)
                return errorControl;

            // Если ErrorTooltip - это строка, создаем ErrorToolTip
            if (errorTooltip is string errorString && !string.IsNullOrEmpty(errorString))
            {
                return new ErrorToolTip
                {
                    Title = errorTooltipTitle,
                    ErrorMessage = errorString,
                    HelpText = errorTooltipHelpText
                };
            }

            // An empty string or an object of any other type also ends here and gives null.
            return null;
        }
    }
