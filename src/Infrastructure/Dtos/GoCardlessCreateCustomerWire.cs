namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

using System.Text.Json.Serialization;

/// <summary>Top-level wrapper for POST /customers.</summary>
internal sealed record GoCardlessCreateCustomerWire(
    [property: JsonPropertyName(GoCardlessMembers.Customers)] GoCardlessNewCustomerWire Customers)
{
    /// <summary>
    /// Builds the request for a hosting customer we have not seen before. The clientReference is
    /// our own id for them, carried as customer metadata.
    /// </summary>
    public static GoCardlessCreateCustomerWire From(string clientReference, string? email)
    {
        // An empty or whitespace-only email is sent as null rather than blank text. A real address
        // is sent trimmed.
        var normalised = string.IsNullOrWhiteSpace(email) ? null : email.Trim();
        // Only clientReference is set here. ForDefaultMandate writes the separate defaultMandate
        // key.
        var metadata = new Dictionary<string, string> { [GoCardlessMembers.ClientReference] = clientReference };
        return new GoCardlessCreateCustomerWire(new GoCardlessNewCustomerWire(normalised, metadata));
    }

    /// <summary>Builds the request that records a customer's default mandate in its metadata.</summary>
    public static GoCardlessCreateCustomerWire ForDefaultMandate(string mandateId) =>
        new(new GoCardlessNewCustomerWire(null, new Dictionary<string, string> { [GoCardlessMembers.DefaultMandate] = mandateId }));
}
