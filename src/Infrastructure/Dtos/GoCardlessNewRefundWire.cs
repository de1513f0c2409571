using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

/// <summary>
/// TotalAmountConfirmation is its own field, separate from Amount. Neither value is range-checked
/// here.
/// </summary>
internal sealed record GoCardlessNewRefundWire(
    [property: JsonPropertyName("amount")] int Amount,
    [property: JsonPropertyName("total_amount_confirmation")]
    int TotalAmountConfirmation,
    [property: JsonPropertyName("links")] GoCardlessRefundLinksWire Links,
    [property: JsonPropertyName("metadata")] GoCardlessRefundMetadataWire Metadata);
