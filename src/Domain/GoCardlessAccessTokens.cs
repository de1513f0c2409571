using Renrelia.Hostpanel.Plugins.GoCardless.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Domain;

/// <summary>
/// GoCardless tells a sandbox token from a live one only by its prefix, so
/// the two must never be confused about which environment they belong to.
/// </summary>
internal static class GoCardlessAccessTokens
{
    private const string SandboxPrefix = "sandbox_";
    private const string LivePrefix = "live_";

    /// <summary>
    /// Gets the prefix every access token for the mode starts with.
    /// </summary>
    public static string Prefix(GoCardlessMode mode) =>
        mode switch
        {
            GoCardlessMode.Sandbox => SandboxPrefix,
            GoCardlessMode.Live => LivePrefix,
            _ => throw new ArgumentOutOfRangeException(nameof(mode), mode, "Unknown GoCardless mode."),
        };

    /// <summary>
    /// Checks whether a token was issued for the given mode, and carries
    /// something beyond the bare prefix.
    /// </summary>
    public static bool Matches(GoCardlessMode mode, string token)
    {
        // An undefined mode throws here rather than returning false, so it is never mistaken for a
        // token from the other environment.
        var prefix = Prefix(mode);

        // The length check refuses a bare "live_" or "sandbox_". The ordinal match is
        // case-sensitive, so "Live_abc" fails for live mode.
        return token.Length > prefix.Length && token.StartsWith(prefix, StringComparison.Ordinal);
    }
}
