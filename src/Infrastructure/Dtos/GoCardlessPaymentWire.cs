namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

using System.Text.Json.Serialization;
using Renrelia.Hostpanel.Plugins.GoCardless.Domain;

internal sealed record GoCardlessPaymentWire(
    [property: JsonPropertyName(GoCardlessMembers.Id)] string Id,
    [property: JsonPropertyName(GoCardlessMembers.Status)] string Status,
    [property: JsonPropertyName(GoCardlessMembers.Amount)] long? Amount = null,
    [property: JsonPropertyName(GoCardlessMembers.AmountRefunded)] long? AmountRefunded = null,
    [property: JsonPropertyName(GoCardlessMembers.Currency)] string? Currency = null,
    [property: JsonPropertyName(GoCardlessMembers.Metadata)] Dictionary<string, string>? Metadata = null,
    [property: JsonPropertyName(GoCardlessMembers.Links)] GoCardlessPaymentReadLinksWire? Links = null)
{
    public GoCardlessPayment ToDomain()
    {
        string? chargeKey = null;
        // If Metadata is null, the null-conditional skips the lookup. If the charge key entry is
        // missing, TryGetValue leaves chargeKey null. Either way, a payment with no charge key
        // still converts.
        this.Metadata?.TryGetValue(GoCardlessMembers.ChargeKey, out chargeKey);
        // If Links is absent, the mandate passes as null.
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
