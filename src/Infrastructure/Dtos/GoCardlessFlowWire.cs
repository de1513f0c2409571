/*
 * Describes a flow response, which carries only the authorisation URL string.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

internal sealed record GoCardlessFlowWire(
    [property: JsonPropertyName(GoCardlessMembers.AuthorisationUrl)] string AuthorisationUrl
);
