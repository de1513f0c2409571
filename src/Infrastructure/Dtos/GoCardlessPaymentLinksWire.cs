/*
 * Links an outgoing payment to a mandate by its identifier, which cannot be null.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

internal sealed record GoCardlessPaymentLinksWire(
    [property: JsonPropertyName(GoCardlessMembers.Mandate)] string Mandate);
