using System.Text.Json.Serialization;
using Renrelia.Hostpanel.Plugins.GoCardless.Domain;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

/// <summary>Wire shape of the <c>List customer bank accounts</c> response.</summary>
internal sealed record GoCardlessBankAccountListWire(
    [property: JsonPropertyName("customer_bank_accounts")] List<GoCardlessBankAccountWire> CustomerBankAccounts)
{
    /// <summary>
    /// An absent or null array gives an empty list, never null. Each element maps one-to-one,
    /// keeping order.
    /// </summary>
    public IReadOnlyList<GoCardlessBankAccount> ToDomain()
        => CustomerBankAccounts?.Select(static a => a.ToDomain()).ToList() ?? [];
}

/// <summary>Wire shape of a single bank-account envelope.</summary>
internal sealed record GoCardlessBankAccountWire(
    [property: JsonPropertyName("id")]                    string  Id,
    [property: JsonPropertyName("bank_name")]             string? BankName           = null,
    [property: JsonPropertyName("account_number_ending")] string? AccountNumberEnding = null)
{
    /// <summary>
    /// Bank name and account ending stay null when the response omits them.
    /// </summary>
    public GoCardlessBankAccount ToDomain() => new(Id, BankName, AccountNumberEnding);
}
