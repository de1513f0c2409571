/*
 * Reads the links of a fetched payment; the mandate may be absent, so it is nullable.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

internal sealed record GoCardlessPaymentReadLinksWire(
    [property: JsonPropertyName(GoCardlessMembers.Mandate)] string? Mandate);
