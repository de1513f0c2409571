using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

/// <summary>
/// Redirect, exit and links are always sent. Language and the prefilled customer are omitted when
/// null, so callers can skip either.
/// </summary>
internal sealed record GoCardlessNewFlowWire(
    [property: JsonPropertyName("redirect_uri")]
    string RedirectUri,
    [property: JsonPropertyName("exit_uri")]
    string ExitUri,
    [property: JsonPropertyName("links")]
    GoCardlessFlowLinksWire Links,
    [property: JsonPropertyName("language")] [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    string? Language = null,
    [property: JsonPropertyName("prefilled_customer")] [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    GoCardlessPrefilledCustomerWire? PrefilledCustomer = null);
