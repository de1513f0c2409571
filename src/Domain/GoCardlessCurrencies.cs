namespace Renrelia.Hostpanel.Plugins.GoCardless.Domain;

/// <summary>
/// GoCardless reports currencies by their alpha or numeric code; only these two
/// are supported here.
/// </summary>
internal static class GoCardlessCurrencies
{
    /// <summary>
    /// Alpha lookups ignore case, so "eur" finds EUR, while numeric codes must match exactly. Any
    /// currency not listed gives null rather than throwing.
    /// </summary>
    private static readonly GoCardlessCurrency[] Supported =
    [
        new("EUR", "978"),
        new("GBP", "826"),
    ];

    /// <summary>
    /// Finds a supported currency by its alpha code.
    /// </summary>
    public static GoCardlessCurrency? FromAlpha(string alpha) =>
        Supported.FirstOrDefault(c => string.Equals(c.Alpha, alpha, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Finds a supported currency by its numeric code.
    /// </summary>
    public static GoCardlessCurrency? FromNumeric(string numeric) =>
        Supported.FirstOrDefault(c => string.Equals(c.Numeric, numeric, StringComparison.Ordinal));
}
