/*
 * Maps the billing request object returned by the API into the domain type, lifting the payment
 * and mandate ids out of its optional links.
 */
namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

using System.Text.Json.Serialization;
using Renrelia.Hostpanel.Plugins.GoCardless.Domain;

/// <summary>The GoCardless Billing Request object as the API returns it.</summary>
internal sealed record GoCardlessBillingRequestWire(
    [property: JsonPropertyName(GoCardlessMembers.Id)] string Id,
    [property: JsonPropertyName(GoCardlessMembers.Status)] string Status,
    [property: JsonPropertyName(GoCardlessMembers.Links)] GoCardlessBillingRequestLinksWire? Links = null)
{
    /// <summary>
    /// With no links object in the response, both ids come through as null instead of throwing.
    /// </summary>
    public GoCardlessBillingRequest ToDomain() =>
        new(this.Id, this.Status, this.Links?.PaymentRequestPayment, this.Links?.MandateRequestMandate);
}
