/*
 * Describes the JSON body sent to create a refund: amount, a total-amount confirmation, refund
 * links and refund metadata, with keys taken from GoCardlessMembers constants.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

internal sealed record GoCardlessNewRefundWire(
    [property: JsonPropertyName(GoCardlessMembers.Amount)] int Amount,
    [property: JsonPropertyName(GoCardlessMembers.TotalAmountConfirmation)]
    int TotalAmountConfirmation,
    [property: JsonPropertyName(GoCardlessMembers.Links)] GoCardlessRefundLinksWire Links,
    [property: JsonPropertyName(GoCardlessMembers.Metadata)] GoCardlessRefundMetadataWire Metadata);
