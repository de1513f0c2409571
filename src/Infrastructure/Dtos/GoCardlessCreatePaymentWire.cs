namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

using System.Text.Json.Serialization;
using Renrelia.Hostpanel.Plugins.GoCardless.Domain;

/// <summary>Top-level wrapper for POST /payments.</summary>
internal sealed record GoCardlessCreatePaymentWire(
    [property: JsonPropertyName(GoCardlessMembers.Payments)] GoCardlessNewPaymentWire Payments)
{
    /// <summary>
    /// Builds the request that charges a mandate already on file, with no billing request.
    /// </summary>
    public static GoCardlessCreatePaymentWire From(
        string mandateId, long amountMinor, GoCardlessCurrency currency, string? description, string? chargeKey) =>
        new(new GoCardlessNewPaymentWire(
            Amount: GoCardlessAmounts.ToWire(amountMinor),
            Currency: currency.Alpha,
            Description: GoCardlessDescriptions.Fit(description),
            Links: new GoCardlessPaymentLinksWire(mandateId),
            Metadata: new GoCardlessChargeMetadataWire(chargeKey)));
}
