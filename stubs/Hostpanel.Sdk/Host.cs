// Stand-in for the host panel's plug-in SDK (Hostpanel.Sdk.Plugins.Host): only the members the plug-in calls.
namespace Hostpanel.Sdk.Plugins.Host;

/// <summary>What the host offers a plug-in; each capability is its own interface.</summary>
public interface IPluginHostApi;

/// <summary>A host that can be asked to read an order's status again.</summary>
public interface IPluginHostPaymentApi : IPluginHostApi
{
    Task RequestOrderReadAsync(string orderId, CancellationToken ct);
}
