using Renrelia.Hostpanel.Plugins.GoCardless.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Domain;

/// <summary>
/// A GoCardless webhook event reading only the two resources this plugin
/// deals with: billing requests and payments. Every other event type is
/// ignored.
/// </summary>
internal sealed record GoCardlessWebhookEvent(
    GoCardlessEventResource Resource,
    GoCardlessEventAction Action,
    string? BillingRequestId,
    string? PaymentId = null)
{
    /// <summary>
    /// The billing request id to read the gateway order id from, or null
    /// when the event does not complete or cancel one.
    /// </summary>
    public string? OrderToRead =>
        Resource == GoCardlessEventResource.BillingRequests
        && Action is GoCardlessEventAction.Fulfilled
            or GoCardlessEventAction.Cancelled
            or GoCardlessEventAction.Failed
        && !string.IsNullOrWhiteSpace(BillingRequestId)
            ? BillingRequestId
            : null;

    /// <summary>
    /// The payment id to read the charge trackers from, or null when the
    /// event does not move a payment on.
    /// </summary>
    public string? PaymentToCheck =>
        Resource == GoCardlessEventResource.Payments
        && Action is GoCardlessEventAction.Failed or GoCardlessEventAction.ChargedBack
        && !string.IsNullOrWhiteSpace(PaymentId)
            ? PaymentId
            : null;
}
