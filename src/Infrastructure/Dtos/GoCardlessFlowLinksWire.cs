/*
 * Describes the links of a flow response, which hold only the billing request string.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

internal sealed record GoCardlessFlowLinksWire(
    [property: JsonPropertyName(GoCardlessMembers.BillingRequest)] string BillingRequest
);
