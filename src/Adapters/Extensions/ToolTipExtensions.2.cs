/*
 * Builds an ErrorToolTip control from plain values, applying the optional parts only when they are
 * given.
 */
using Avalonia.Layout;
using ConfigurationEditor.Infrastructure.Details.UserControls;


namespace ConfigurationEditor.Infrastructure.Adapters.Extensions
{
    internal static class ToolTipExtensions
    {
        public static ErrorToolTip CreateErrorToolTip(
            string title,
            string? errorMessage = null,
            string? helpText = null,
            double? width = null,
            VerticalAlignment verticalAlignment = VerticalAlignment.Center)
        {
            var toolTip = new ErrorToolTip { Title = title, HelpText = helpText, ArrowVerticalAlignment = verticalAlignment };

            // A null or empty message leaves the property at its default.
            if (!string.IsNullOrEmpty(errorMessage))
                toolTip.ErrorMessage = errorMessage;

            // Without a width, MaxWidth keeps its default; passing 300 caps the tooltip at 300
            // units.
            if (width.HasValue)
                toolTip.MaxWidth = width.Value;

            return toolTip;
        }
    }
}
