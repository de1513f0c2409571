/*
 * Describes the metadata of a list response; Cursors is nullable, so it can be null.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

internal sealed record GoCardlessListMetaWire(
    [property: JsonPropertyName(GoCardlessMembers.Cursors)] GoCardlessCursorsWire? Cursors
);
