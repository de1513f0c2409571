// Stand-in for the host panel's plug-in SDK (Hostpanel.Sdk.Plugins.Endpoints): only the members the plug-in calls.
using Hostpanel.Sdk.Plugins.Host;

namespace Hostpanel.Sdk.Plugins.Endpoints;

/// <summary>A plug-in that answers calls on its own public address, such as webhooks.</summary>
public interface IPluginEndpoints
{
    Task<PluginReply> HandleAsync(PluginCall call, CancellationToken ct);
}

/// <summary>One call as the host hands it on: the raw body, the headers, and the host to call back.</summary>
public sealed record PluginCall(
    ReadOnlyMemory<byte> Body,
    IReadOnlyDictionary<string, IReadOnlyList<string>> Headers,
    IPluginHostApi Host);

public sealed record PluginReply(int Status, byte[] Body, string ContentType)
{
    public static PluginReply Raw(int status, byte[] body, string contentType) => new(status, body, contentType);
}
