using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

/// <summary>
/// Payment defaults to null, so events whose links lack a payment still bind.
/// </summary>
internal sealed record GoCardlessEventLinksWire(
    [property: JsonPropertyName("billing_request")] string BillingRequest,
    [property: JsonPropertyName("payment")] string? Payment = null
);
