/*
 * Holds one deserialized page of refunds, plus list metadata, and converts it into a domain refund
 * page.
 */
namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

using System.Text.Json.Serialization;
using Renrelia.Hostpanel.Plugins.GoCardless.Domain;

internal sealed record GoCardlessRefundListWire(
    [property: JsonPropertyName(GoCardlessMembers.Refunds)] List<GoCardlessRefundWire> Refunds,
    [property: JsonPropertyName(GoCardlessMembers.Meta)] GoCardlessListMetaWire? Meta = null)
{
    public GoCardlessRefundPage ToDomain()
    {
        // If the Refunds array is null, the page gets an empty list instead of throwing.
        var refunds = this.Refunds?.Select(static r => r.ToDomain()).ToList()
            ?? new List<GoCardlessRefund>();
        // The flag is true only when the after cursor is non-empty. A missing meta, missing
        // cursors, or an empty after value all give false.
        return new GoCardlessRefundPage(refunds, !string.IsNullOrEmpty(this.Meta?.Cursors?.After));
    }
}
