namespace Renrelia.Hostpanel.Plugins.GoCardless.Domain;

/// <summary>
/// A bank account GoCardless is threading payments through, reduced to the three
/// values the link checks against the stored one.
/// </summary>
internal sealed record GoCardlessBankAccount(string Id, string BankName, string AccountNumberEnding);
