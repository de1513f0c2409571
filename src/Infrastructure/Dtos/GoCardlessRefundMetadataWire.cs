/*
 * Metadata attached to a refund, holding only its refund identifier.
 */
namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

using System.Text.Json.Serialization;

internal sealed record GoCardlessRefundMetadataWire(
    [property: JsonPropertyName(GoCardlessMembers.RefundId)] string RefundId);
