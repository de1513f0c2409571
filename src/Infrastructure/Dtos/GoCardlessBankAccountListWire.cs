using System.Text.Json.Serialization;
using Renrelia.Hostpanel.Plugins.GoCardless.Domain;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

/// <summary>Wire shape of the <c>List customer bank accounts</c> response.</summary>
internal sealed record GoCardlessBankAccountListWire(
    [property: JsonPropertyName(GoCardlessMembers.CustomerBankAccounts)] List<GoCardlessBankAccountWire> CustomerBankAccounts)
{
    /// <summary>
    /// If the body has no accounts array, the property is left null despite its type, so this
    /// returns an empty list instead of throwing.
    /// </summary>
    public IReadOnlyList<GoCardlessBankAccount> ToDomain()
        => CustomerBankAccounts?.Select(static a => a.ToDomain()).ToList() ?? [];
}

/// <summary>Wire shape of a single bank-account envelope.</summary>
internal sealed record GoCardlessBankAccountWire(
    [property: JsonPropertyName(GoCardlessMembers.Id)]                  string  Id,
    [property: JsonPropertyName(GoCardlessMembers.BankName)]            string? BankName           = null,
    [property: JsonPropertyName(GoCardlessMembers.AccountNumberEnding)] string? AccountNumberEnding = null)
{
    public GoCardlessBankAccount ToDomain() => new(Id, BankName, AccountNumberEnding);
}
