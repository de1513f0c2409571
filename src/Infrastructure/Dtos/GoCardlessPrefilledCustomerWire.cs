/*
 * Holds customer details sent to prefill a form, built from a domain GoCardlessPrefill. Each field
 * is left out of the written JSON when it is null, instead of being sent as an explicit null.
 */
namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

using System.Text.Json.Serialization;
using Renrelia.Hostpanel.Plugins.GoCardless.Domain;

internal sealed record GoCardlessPrefilledCustomerWire(
    [property: JsonPropertyName(GoCardlessMembers.Email), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? Email,
    [property: JsonPropertyName(GoCardlessMembers.GivenName), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? GivenName,
    [property: JsonPropertyName(GoCardlessMembers.FamilyName), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? FamilyName,
    [property: JsonPropertyName(GoCardlessMembers.CountryCode), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? CountryCode,
    [property: JsonPropertyName(GoCardlessMembers.PhoneNumber), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? PhoneNumber)
{
    /// <summary>
    /// Copies the five prefill values by position, in the order email, given name, family name,
    /// country code, phone. All are strings, so if the record's parameters were reordered, values
    /// would swap without a compile error.
    /// </summary>
    public static GoCardlessPrefilledCustomerWire From(GoCardlessPrefill prefill) =>
        new(prefill.Email, prefill.GivenName, prefill.FamilyName, prefill.CountryCode, prefill.PhoneNumber);
}
