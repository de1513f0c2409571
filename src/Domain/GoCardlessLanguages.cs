namespace Renrelia.Hostpanel.Plugins.GoCardless.Domain;

/// <summary>
/// Which languages GoCardless's hosted pages can show, and how one is spelled for it.
/// </summary>
internal static class GoCardlessLanguages
{
    private static readonly HashSet<string> Supported = new(StringComparer.Ordinal)
    {
        "da", "de", "en", "es", "fr", "it", "nb", "pt", "sl", "sv",
    };

    /// <summary>
    /// Turns a customer's language into one GoCardless accepts, or nothing when it
    /// has none to offer, in which case GoCardless falls back to the portal language.
    /// </summary>
    public static string? Accept(string? language)
    {
        // Trimming and lowering let " DE " match "de". Regional tags such as "en-GB" are not in
        // the set and give null.
        var candidate = language?.Trim().ToLowerInvariant();

        return candidate is not null && Supported.Contains(candidate) ? candidate : null;
    }
}
