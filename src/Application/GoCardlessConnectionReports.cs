using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Lifecycle;
using Renrelia.Hostpanel.Plugins.GoCardless.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Application;

/// <summary>
/// The health line a connection probe gives back, kept apart from the gateway so
/// the wording and the classification are pinned by tests without standing up an
/// HTTP client. Every state has its own line, because every state means something
/// different for the person reading it.
/// </summary>
internal static class GoCardlessConnectionReports
{
    public const string ConnectedDetail = "GoCardless accepted the access token.";

    public const string RefusedDetail =
        "GoCardless refused the access token. Check the token and the mode.";

    public const string RateLimitedDetail = "GoCardless is limiting the calls. Try again in a moment.";

    public const string UnavailableDetail =
        "GoCardless could not be reached or answered with an error.";

    public const string NotConfiguredDetail =
        "The settings are not complete: check the mode and its access token.";

    /// <summary>
    /// The report for a probe that found the settings incomplete, which never
    /// asks GoCardless anything.
    /// </summary>
    public static PluginStatusReport NotConfigured { get; } =
        new(PluginHealth.Unhealthy, NotConfiguredDetail);

    /// <summary>
    /// RateLimited is only Degraded because the token was not refused and a later probe may pass.
    /// Refused and Unavailable are both Unhealthy but keep separate lines, since one needs the
    /// settings changed and the other does not. A new state without an arm here throws when it is
    /// reported.
    /// </summary>
    public static PluginStatusReport From(GoCardlessConnectionState state) => state switch
    {
        GoCardlessConnectionState.Connected => new PluginStatusReport(
            PluginHealth.Healthy, ConnectedDetail),

        GoCardlessConnectionState.Refused => new PluginStatusReport(
            PluginHealth.Unhealthy, RefusedDetail),

        GoCardlessConnectionState.RateLimited => new PluginStatusReport(
            PluginHealth.Degraded, RateLimitedDetail),

        GoCardlessConnectionState.Unavailable => new PluginStatusReport(
            PluginHealth.Unhealthy, UnavailableDetail),

        _ => throw new ArgumentOutOfRangeException(nameof(state), state, "Unknown connection state."),
    };
}
