/*
 * Shapes the body for creating a billing request, where each member is left out of the JSON when
 * null, so callers send only the parts they set.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

/// <summary>
/// Mandate request and links default to null. FallbackEnabled is nullable, so false is still
/// written and only null removes it; a caller setting just payment and metadata gets a body without
/// fallback, mandate or link keys.
/// </summary>
internal sealed record GoCardlessNewBillingRequestWire(
    [property: JsonPropertyName(GoCardlessMembers.PaymentRequest)] [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    GoCardlessPaymentRequestWire? PaymentRequest,
    [property: JsonPropertyName(GoCardlessMembers.FallbackEnabled)] [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    bool? FallbackEnabled,
    [property: JsonPropertyName(GoCardlessMembers.Metadata)] [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    GoCardlessOrderMetadataWire? Metadata,
    [property: JsonPropertyName(GoCardlessMembers.MandateRequest)] [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    GoCardlessMandateRequestWire? MandateRequest = null,
    [property: JsonPropertyName(GoCardlessMembers.Links)] [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    GoCardlessBillingRequestCustomerLinksWire? Links = null);
