namespace Renrelia.Hostpanel.Plugins.GoCardless.Domain;

/// <summary>
/// A billing request as the link reads it back: enough to know where to send
/// the customer and whether the mandate has been approved.
/// </summary>
/// <param name="Id">The request's ID on GoCardless.</param>
/// <param name="Status">The request's status as GoCardless reports it.</param>
/// <param name="PaymentId">The payment the request will charge.</param>
/// <param name="MandateId">
/// The mandate the request approved, when it has one; the agreement that allows
/// recurring charges without the customer having to approve each of them.
/// </param>
internal sealed record GoCardlessBillingRequest(
    string Id,
    string Status,
    string PaymentId,
    string? MandateId = null)
{
    /// <summary>
    /// Checks whether this request is the one the caller asked after.
    /// </summary>
    public bool IsFor(string requestedId) =>
        string.Equals(Id, requestedId, StringComparison.Ordinal);
}
