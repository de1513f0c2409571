/*
 * Describes the links on a webhook event: a billing request string and a payment string that stays
 * null when absent.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

internal sealed record GoCardlessEventLinksWire(
    [property: JsonPropertyName(GoCardlessMembers.BillingRequest)] string BillingRequest,
    [property: JsonPropertyName(GoCardlessMembers.Payment)] string? Payment = null
);
