namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

using System.Text.Json.Serialization;

/// <summary>The pagination cursors of a list response.</summary>
internal sealed record GoCardlessCursorsWire(
    [property: JsonPropertyName(GoCardlessMembers.After)] string? After);
