/*
 * Describes the links of a mandate: the customer string and the customer bank account string, both
 * declared non-nullable.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

internal sealed record GoCardlessMandateLinksWire(
    [property: JsonPropertyName(GoCardlessMembers.Customer)] string Customer,
    [property: JsonPropertyName(GoCardlessMembers.CustomerBankAccount)] string CustomerBankAccount
);
