/*
 * Picks a border brush from two bound values, an error tooltip and an editable flag.
 */
using Avalonia;
using Avalonia.Data.Converters;
using Avalonia.Media;

using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System;

namespace ConfigurationEditor.Infrastructure.Details.Converters;

    internal class ErrorBorderBrushConverter : IMultiValueConverter
    {
        public object Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
        {
            // Unset values are removed first, so the indexes below refer to the filtered list: if
            // an earlier binding is unset, later values move down one place.
            var filtered = values
                .Where(v => v != AvaloniaProperty.UnsetValue)
                .ToList();

            if (filtered.Count < 2)
                return GetDefaultBrush();

            object? errorTooltip = filtered.ElementAtOrDefault(0);
            object? editState = filtered.ElementAtOrDefault(1);

            // Если редактор в режиме просмотра — всегда прозрачная рамка
            if (editState is bool isEditable && !isEditable)
                return Brushes.Transparent;

            // Any edit state other than bool false, null included, reaches this check; a new brush
            // is built on every call.
            if (HasError(errorTooltip))
                return new SolidColorBrush(Color.Parse("#96263C"));

            return GetDefaultBrush();
        }

        /// <summary>
        /// Null means no error, a string counts only when it is non-empty, and any other object
        /// counts as an error.
        /// </summary>
        private static bool HasError(object? errorTooltip)
        {
            if (errorTooltip == null || errorTooltip == AvaloniaProperty.UnsetValue)
                return false;

            if (errorTooltip is string str)
                return !string.IsNullOrEmpty(str);

            return true;
        }

    private static IBrush GetDefaultBrush()
        => new SolidColorBrush(Color.Parse("#7D8394"));
    }
