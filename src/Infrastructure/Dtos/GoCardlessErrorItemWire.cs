/*
 * Describes one error item: its reason text and a dictionary of links with string keys and string
 * values.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

internal sealed record GoCardlessErrorItemWire(
    [property: JsonPropertyName(GoCardlessMembers.Reason)] string Reason,
    [property: JsonPropertyName(GoCardlessMembers.Links)] Dictionary<string, string> Links
);
