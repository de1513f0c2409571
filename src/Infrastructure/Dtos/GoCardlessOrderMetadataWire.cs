/*
 * Carries a single order number as metadata, under the GoCardlessMembers.OrderNumber key.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

internal sealed record GoCardlessOrderMetadataWire(
    [property: JsonPropertyName(GoCardlessMembers.OrderNumber)] string OrderNumber);
