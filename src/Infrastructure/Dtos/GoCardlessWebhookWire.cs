/*
 * Webhook request body, deserialized as the list of events under the events member.
 */
namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

using System.Text.Json.Serialization;

internal sealed record GoCardlessWebhookWire(
    [property: JsonPropertyName(GoCardlessMembers.Events)] IReadOnlyList<GoCardlessEventWire> Events);
