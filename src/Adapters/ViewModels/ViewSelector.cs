/*
 * Pairs a view selector identifier with the display name shown for it.
 */
namespace ConfigurationEditor.Infrastructure.Adapters.ViewModels
{
    public sealed class ViewSelector(ViewSelectorId id, string displayName)
    {
        public ViewSelectorId Id { get; } = id;
        public string DisplayName { get; } = displayName;
    }
}
