using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Renrelia.Hostpanel.Plugins.GoCardless.Domain;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

internal sealed record GoCardlessMandateListWire(
    [property: JsonPropertyName(GoCardlessMembers.Mandates)]
    List<GoCardlessMandateWire>? Mandates)
{
    /// <summary>
    /// A missing or null mandates array yields an empty list rather than null.
    /// </summary>
    public IReadOnlyList<GoCardlessMandate> ToDomain() =>
        Mandates?.Select(static m => m.ToDomain()).ToList() ?? [];
}

internal sealed record GoCardlessMandateRequestWire(
    [property: JsonPropertyName(GoCardlessMembers.Currency)] string Currency);

internal sealed record GoCardlessMandateWire(
    [property: JsonPropertyName(GoCardlessMembers.Id)] string Id,
    [property: JsonPropertyName(GoCardlessMembers.Status)] string Status,
    [property: JsonPropertyName(GoCardlessMembers.Links)] GoCardlessMandateLinksWire? Links = null)
{
    /// <summary>
    /// Absent links leave both customer and bank account references null.
    /// </summary>
    public GoCardlessMandate ToDomain() =>
        new(Id, Status, Links?.Customer, Links?.CustomerBankAccount);
}
