/*
 * Holds the amount, currency and description of a payment request, each under its
 * GoCardlessMembers key; unlike the new-payment body, it has no mandate link or metadata.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

internal sealed record GoCardlessPaymentRequestWire(
    [property: JsonPropertyName(GoCardlessMembers.Amount)] int Amount,
    [property: JsonPropertyName(GoCardlessMembers.Currency)] string Currency,
    [property: JsonPropertyName(GoCardlessMembers.Description)] string Description);
