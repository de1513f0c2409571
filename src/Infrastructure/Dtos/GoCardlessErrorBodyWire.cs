using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

/// <summary>
/// Body of the provider's error: a type word plus one entry per error.
/// </summary>
internal sealed record GoCardlessErrorBodyWire(
    [property: JsonPropertyName("type")] string Type,
    [property: JsonPropertyName("errors")] List<GoCardlessErrorItemWire> Errors
);
