namespace Renrelia.Hostpanel.Plugins.GoCardless.Domain.Enums;

/// What asking GoCardless whether the configured access token works for the
/// configured mode came back as.
internal enum GoCardlessConnectionState
{
    /// <summary>
    /// No member is zero, so a default value is never a valid result.
    /// </summary>
    Connected = 1,
    Refused = 2,
    RateLimited = 3,
    Unavailable = 4
}
