/*
 * Links object of a refund, carrying the identifier of its payment.
 */
namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

using System.Text.Json.Serialization;

internal sealed record GoCardlessRefundLinksWire(
    [property: JsonPropertyName(GoCardlessMembers.Payment)] string Payment);
