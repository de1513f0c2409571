/*
 * Reads a webhook event from JSON and converts it to the domain event, turning the resource type
 * and action strings into enums and copying out the link values.
 */
using System.Text.Json.Serialization;
using Renrelia.Hostpanel.Plugins.GoCardless.Domain;
using Renrelia.Hostpanel.Plugins.GoCardless.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

internal sealed record GoCardlessEventWire(
    [property: JsonPropertyName(GoCardlessMembers.ResourceType)] string ResourceType,
    [property: JsonPropertyName(GoCardlessMembers.Action)] string Action,
    [property: JsonPropertyName(GoCardlessMembers.Links)] GoCardlessEventLinksWire? Links
)
{
    /// <summary>
    /// When Links is null, both link values passed on are null. Each string is parsed with the
    /// enum's Unknown member as the second argument.
    /// </summary>
    public GoCardlessWebhookEvent ToDomain() =>
        new(
            GoCardlessStatusWords.Parse(ResourceType, GoCardlessEventResource.Unknown),
            GoCardlessStatusWords.Parse(Action, GoCardlessEventAction.Unknown),
            Links?.BillingRequest,
            Links?.Payment
        );
}
