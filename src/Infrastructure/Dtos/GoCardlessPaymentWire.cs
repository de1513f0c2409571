namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

using System.Text.Json.Serialization;
using Renrelia.Hostpanel.Plugins.GoCardless.Domain;

/// <summary>
/// Amount, refunded amount and currency may be absent from the payload and then stay null.
/// </summary>
internal sealed record GoCardlessPaymentWire(
    [property: JsonPropertyName("id")] string Id,
    [property: JsonPropertyName("status")] string Status,
    [property: JsonPropertyName("amount")] long? Amount = null,
    [property: JsonPropertyName("amount_refunded")] long? AmountRefunded = null,
    [property: JsonPropertyName("currency")] string? Currency = null,
    [property: JsonPropertyName("metadata")] Dictionary<string, string>? Metadata = null,
    [property: JsonPropertyName("links")] GoCardlessPaymentReadLinksWire? Links = null)
{
    public GoCardlessPayment ToDomain()
    {
        string? chargeKey = null;
        // chargeKey stays null when metadata is missing or has no chargeKey entry, so the domain
        // payment must accept a null key.
        this.Metadata?.TryGetValue("chargeKey", out chargeKey);
        return new GoCardlessPayment(
            this.Id,
            this.Status,
            this.Amount,
            this.AmountRefunded,
            this.Currency,
            chargeKey,
            this.Links?.Mandate);
    }
}
