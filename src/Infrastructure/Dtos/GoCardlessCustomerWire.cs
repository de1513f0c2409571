/*
 * Maps the customer object returned by the API into the domain type, reading the default mandate
 * id from the customer's string metadata.
 */
namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

using System.Text.Json.Serialization;
using Renrelia.Hostpanel.Plugins.GoCardless.Domain;

/// <summary>The GoCardless Customer object as the API returns it.</summary>
internal sealed record GoCardlessCustomerWire(
    [property: JsonPropertyName(GoCardlessMembers.Id)] string Id,
    [property: JsonPropertyName(GoCardlessMembers.Metadata)] Dictionary<string, string>? Metadata = null)
{
    public GoCardlessCustomer ToDomain()
    {
        // Initialised because the null-conditional call below may not run, and the out argument
        // would then stay unassigned.
        string? defaultMandate = null;
        // A missing metadata map or a missing key both leave the default null, so a customer with
        // no recorded mandate still maps.
        this.Metadata?.TryGetValue(GoCardlessMembers.DefaultMandate, out defaultMandate);
        return new GoCardlessCustomer(this.Id, defaultMandate);
    }
}
