/*
 * Turns one page of a billing request list response into a domain page of mapped items plus the
 * cursor for the next page. The two links records describe nested link objects and are not used in
 * that mapping.
 */
using System.Text.Json.Serialization;
using Renrelia.Hostpanel.Plugins.GoCardless.Domain;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

/// <summary>
/// Wire shape of one page of the billing-request list response.
/// </summary>
internal sealed record GoCardlessBillingRequestListWire(
    [property: JsonPropertyName(GoCardlessMembers.BillingRequests)] List<GoCardlessBillingRequestWire> BillingRequests,
    [property: JsonPropertyName(GoCardlessMembers.Meta)]             GoCardlessListMetaWire? Meta = null)
{
    public GoCardlessBillingRequestPage ToDomain()
    {
        var items = (BillingRequests?.Select(static b => b.ToDomain()).ToList() ?? []);
        string? next = Meta?.Cursors?.After;
        // An empty or absent "after" cursor both become null, so callers only need a null check to
        // know that no further page follows.
        return new GoCardlessBillingRequestPage(items, string.IsNullOrEmpty(next) ? null : next);
    }
}

internal sealed record GoCardlessBillingRequestLinksWire(
    [property: JsonPropertyName(GoCardlessMembers.PaymentRequestPayment)] string  PaymentRequestPayment,
    [property: JsonPropertyName(GoCardlessMembers.MandateRequestMandate)] string? MandateRequestMandate = null);

internal sealed record GoCardlessBillingRequestCustomerLinksWire(
    [property: JsonPropertyName(GoCardlessMembers.Customer)] string Customer);
