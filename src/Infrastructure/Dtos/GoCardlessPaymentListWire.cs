/*
 * Reads one page of a payment list from JSON and turns it into a domain GoCardlessPaymentPage that
 * holds the mapped payments and the cursor for the following page.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Renrelia.Hostpanel.Plugins.GoCardless.Domain;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

internal sealed record GoCardlessPaymentListWire(
    [property: JsonPropertyName(GoCardlessMembers.Payments)] List<GoCardlessPaymentWire> Payments,
    [property: JsonPropertyName(GoCardlessMembers.Meta)] GoCardlessListMetaWire? Meta = null)
{
    public GoCardlessPaymentPage ToDomain()
    {
        // A missing payments array gives an empty list instead of null.
        var domain = Payments?.Select(p => p.ToDomain()).ToList() ?? new List<GoCardlessPayment>();
        var after  = Meta?.Cursors?.After;
        // An empty or absent after cursor becomes null, so both cases are reported the same way.
        return new GoCardlessPaymentPage(domain, string.IsNullOrEmpty(after) ? null : after);
    }
}
