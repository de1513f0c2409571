/*
 * Shapes the body for creating a customer; email is dropped when null, while metadata has no
 * ignore condition of its own.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

internal sealed record GoCardlessNewCustomerWire(
    [property: JsonPropertyName(GoCardlessMembers.Email)] [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    string? Email,
    [property: JsonPropertyName(GoCardlessMembers.Metadata)]
    Dictionary<string, string> Metadata);
