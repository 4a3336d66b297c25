/*
 * Builds an ErrorToolTip from a title plus optional error text, help text, maximum width and arrow
 * alignment.
 */
using ConfigurationEditor.Infrastructure.Details.UserControls;
using Avalonia.Layout;

namespace ConfigurationEditor.Infrastructure.Adapters.Extensions;

internal static class ToolTipExtensions
{
    public static ErrorToolTip CreateErrorToolTip(
        string title,
        string? errorMessage = null,
        string? helpText = null,
        double? width = null,
        VerticalAlignment verticalAlignment = VerticalAlignment.Center)
    {
        var toolTip = new ErrorToolTip
        {
            Title = title,
            HelpText = helpText,
            ArrowVerticalAlignment = verticalAlignment
        };

        // Устанавливаем ErrorMessage только если оно передано
        if (!string.IsNullOrEmpty(errorMessage))
        {
            // A null or empty message is not assigned, so the tooltip keeps its own default
            // ErrorMessage.
            toolTip.ErrorMessage = errorMessage;
        }

        if (width.HasValue)
        {
            // Without a width, MaxWidth stays at the control's default.
            toolTip.MaxWidth = width.Value;
        }

        return toolTip;
    }
}
