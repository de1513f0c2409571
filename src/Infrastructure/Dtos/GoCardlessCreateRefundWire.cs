namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

using System.Text.Json.Serialization;
using Renrelia.Hostpanel.Plugins.GoCardless.Domain;

/// <summary>Top-level wrapper for POST /refunds.</summary>
internal sealed record GoCardlessCreateRefundWire(
    [property: JsonPropertyName(GoCardlessMembers.Refunds)] GoCardlessNewRefundWire Refunds)
{
    /// <summary>
    /// Builds the request that refunds a GoCardless payment, with the total amount confirmation
    /// and our refund id as metadata.
    /// </summary>
    public static GoCardlessCreateRefundWire From(
        string paymentId, long amountMinor, long totalAmountConfirmation, string hostRefundId) =>
        new(new GoCardlessNewRefundWire(
            Amount: GoCardlessAmounts.ToWire(amountMinor),
            TotalAmountConfirmation: GoCardlessAmounts.ToWire(totalAmountConfirmation),
            Links: new GoCardlessRefundLinksWire(paymentId),
            Metadata: new GoCardlessRefundMetadataWire(hostRefundId)));
}
