using Renrelia.Hostpanel.Plugins.GoCardless.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Domain;

/// <summary>
/// A mandate as GoCardless reports it, reduced to the ends this link checks
/// and reads back: the mandate ID asked for, the one that comes back, and
/// whether the mandate is approved to charge.
/// </summary>
internal sealed record GoCardlessMandate(
    string Id,
    string Status,
    string? CustomerId,
    string? BankAccountId)
{
    /// <summary>
    /// Whether the mandate is approved to take a payment right now.
    /// </summary>
    public bool IsUsable =>
        GoCardlessStatusWords.Parse(Status, GoCardlessMandateStatus.Unknown) is
            GoCardlessMandateStatus.Active or
            GoCardlessMandateStatus.Transferred or
            GoCardlessMandateStatus.ReinstatementInProgress;

    /// <summary>
    /// Checks whether this mandate is the one the caller asked after.
    /// </summary>
    public bool IsFor(string requestedId) =>
        string.Equals(Id, requestedId, StringComparison.Ordinal);

    /// <summary>
    /// Checks whether this mandate belongs to the given customer.
    /// </summary>
    public bool BelongsTo(string customerId) =>
        string.Equals(CustomerId, customerId, StringComparison.Ordinal);
}
