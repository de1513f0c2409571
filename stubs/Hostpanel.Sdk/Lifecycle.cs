// Stand-in for the host panel's plug-in SDK (Hostpanel.Sdk.Plugins.Lifecycle): only the members the plug-in calls.
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.Lifecycle;

/// <summary>A plug-in whose connection the admin can check.</summary>
public interface IPluginStatus
{
    Task<PluginStatusReport> GetStatusAsync(CancellationToken ct);
}

public sealed record PluginStatusReport(PluginHealth Health, string Detail);
