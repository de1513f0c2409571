namespace Renrelia.Hostpanel.Plugins.GoCardless.Domain;

/// <summary>
/// A currency GoCardless reports, by the codes it happens to carry, so a
/// currency stored one way is recognised when it turns up the other.
/// </summary>
internal sealed record GoCardlessCurrency(string Alpha, string Numeric);
