/*
 * Describes the body inside an error response: an error type string plus the list of individual
 * error items.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

internal sealed record GoCardlessErrorBodyWire(
    [property: JsonPropertyName(GoCardlessMembers.Type)] string Type,
    [property: JsonPropertyName(GoCardlessMembers.Errors)] List<GoCardlessErrorItemWire> Errors
);
