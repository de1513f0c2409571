using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

/// <summary>
/// Links is a free name-to-string map, so any link key is kept.
/// </summary>
internal sealed record GoCardlessErrorItemWire(
    [property: JsonPropertyName("reason")] string Reason,
    [property: JsonPropertyName("links")] Dictionary<string, string> Links
);
