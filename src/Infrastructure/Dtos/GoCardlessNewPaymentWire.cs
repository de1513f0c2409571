using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

/// <summary>
/// Body sent to create a payment. The JSON keys come from the attributes, so renaming a property
/// leaves the wire shape unchanged.
/// </summary>
internal sealed record GoCardlessNewPaymentWire(
    [property: JsonPropertyName("amount")] int Amount,
    [property: JsonPropertyName("currency")] string Currency,
    [property: JsonPropertyName("description")] string Description,
    [property: JsonPropertyName("links")] GoCardlessPaymentLinksWire Links,
    [property: JsonPropertyName("metadata")] GoCardlessChargeMetadataWire Metadata);
