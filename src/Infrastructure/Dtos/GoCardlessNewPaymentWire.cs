/*
 * Describes the JSON body sent to create a payment: amount, currency, description, the mandate
 * link and charge metadata, each written under the key named by its GoCardlessMembers constant.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

internal sealed record GoCardlessNewPaymentWire(
    [property: JsonPropertyName(GoCardlessMembers.Amount)] int Amount,
    [property: JsonPropertyName(GoCardlessMembers.Currency)] string Currency,
    [property: JsonPropertyName(GoCardlessMembers.Description)] string Description,
    [property: JsonPropertyName(GoCardlessMembers.Links)] GoCardlessPaymentLinksWire Links,
    [property: JsonPropertyName(GoCardlessMembers.Metadata)] GoCardlessChargeMetadataWire Metadata);
