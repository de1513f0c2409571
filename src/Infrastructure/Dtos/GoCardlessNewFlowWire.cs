/*
 * Shapes the body for starting a flow: the redirect URI, exit URI and links are required by the
 * constructor, while language and prefilled customer details default to null and are then left out
 * of the JSON.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

internal sealed record GoCardlessNewFlowWire(
    [property: JsonPropertyName(GoCardlessMembers.RedirectUri)]
    string RedirectUri,
    [property: JsonPropertyName(GoCardlessMembers.ExitUri)]
    string ExitUri,
    [property: JsonPropertyName(GoCardlessMembers.Links)]
    GoCardlessFlowLinksWire Links,
    [property: JsonPropertyName(GoCardlessMembers.Language)] [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    string? Language = null,
    [property: JsonPropertyName(GoCardlessMembers.PrefilledCustomer)] [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    GoCardlessPrefilledCustomerWire? PrefilledCustomer = null);
