namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Exceptions.Enums;

/// <summary>
/// The numbers are explicit and not contiguous, so a new kind needs a number not already used here.
/// </summary>
internal enum GoCardlessFailureKind
{
    /// GoCardless itself answered: the request reached it and was refused.
    VendorError = 1,

    /// The answer arrived but the body could not be read as JSON.
    UnreadableBody = 2,

    /// The call did not complete within the deadline. GoCardless may or may not have
    /// received it.
    Timeout = 3,

    /// No answer could be obtained at all: DNS, connection refused, TLS.
    Transport = 4,

    /// A 3xx was answered.
    RedirectedAway = 7,

    /// GoCardless is throttling this account.
    RateLimited = 8,

    ServerError = 9
}
