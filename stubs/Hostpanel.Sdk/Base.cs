// Stand-in for the host panel's plug-in SDK (Hostpanel.Sdk.Base): only the members the plug-in calls.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Hostpanel.Sdk.Base;

/// <summary>What every payment gateway plug-in derives from: its logger and its own settings.</summary>
public abstract class PaymentGatewayBase
{
    private readonly string _pluginId;
    private readonly IConfiguration _configuration;

    protected PaymentGatewayBase(string pluginId, IConfiguration configuration, ILogger logger)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(pluginId);
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentNullException.ThrowIfNull(logger);
        _pluginId = pluginId;
        _configuration = configuration;
        Logger = logger;
    }

    protected ILogger Logger { get; }

    /// <summary>A plug-in reads only its own section, named by its id, so "mode" is "gocardless:mode".</summary>
    protected string? GetConfig(string key) => _configuration[$"{_pluginId}:{key}"];
}
