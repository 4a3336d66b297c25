/*
 * Positional record bundling an id, name and description string with a NetworkInterface.
 */
using System.Net.NetworkInformation;

namespace ConfigurationEditor.Infrastructure.Adapters.ViewModels;

public record NetworkInterfaceItem(
    string Id,
    string Name,
    string Description,
    NetworkInterface Interface
);
