namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

using System.Text.Json.Serialization;
using Renrelia.Hostpanel.Plugins.GoCardless.Domain;

/// <summary>Top-level wrapper for POST /billing_request_flows.</summary>
internal sealed record GoCardlessCreateFlowWire(
    [property: JsonPropertyName(GoCardlessMembers.BillingRequestFlows)] GoCardlessNewFlowWire BillingRequestFlows)
{
    /// <summary>
    /// The flow that turns a billing request into a hosted page. Both redirect and exit go to the
    /// same return endpoint. Prefill is folded in only when there are customer details to send.
    /// </summary>
    public static GoCardlessCreateFlowWire From(string billingRequestId, string returnUrl, GoCardlessPrefill prefill)
    {
        // Without customer details no prefilled customer is built, but the language is still
        // passed on.
        var prefilled = prefill.HasCustomerDetails ? GoCardlessPrefilledCustomerWire.From(prefill) : null;

        // Redirect and exit share returnUrl, so that endpoint sees both completed and abandoned
        // flows.
        return new GoCardlessCreateFlowWire(new GoCardlessNewFlowWire(
            RedirectUri: returnUrl,
            ExitUri: returnUrl,
            Links: new GoCardlessFlowLinksWire(billingRequestId),
            Language: prefill.Language,
            PrefilledCustomer: prefilled));
    }
}
