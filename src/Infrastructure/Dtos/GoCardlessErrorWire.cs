/*
 * Describes the outer error envelope, whose single error member holds the body record.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

internal sealed record GoCardlessErrorWire(
    [property: JsonPropertyName(GoCardlessMembers.Error)] GoCardlessErrorBodyWire Error
);
