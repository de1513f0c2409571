using System.Diagnostics.CodeAnalysis;

using Renrelia.Hostpanel.Plugins.GoCardless.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Domain;

/// <summary>
/// Which hosted-page host belongs to which environment, and who to trust to say so.
/// </summary>
internal static class GoCardlessHosts
{
    private const string LiveHostedPageHost = "pay.gocardless.com";
    private const string SandboxHostedPageHost = "pay-sandbox.gocardless.com";

    /// <summary>
    /// Checks whether a confirmation URL is a GoCardless hosted page in the
    /// requested environment, and so safe to send the customer to.
    /// </summary>
    public static bool IsHostedPageUrl(
        GoCardlessMode mode,
        [NotNullWhen(true)] string? url)
    {
        // An unknown mode throws instead of returning false, so a caller never reads it as a
        // rejected URL.
        var expectedHost = mode switch
        {
            GoCardlessMode.Sandbox => SandboxHostedPageHost,
            GoCardlessMode.Live => LiveHostedPageHost,
            _ => throw new ArgumentOutOfRangeException(nameof(mode), mode, "Unknown GoCardless mode."),
        };

        // A null or relative URL fails TryCreate. Plain http, an explicit port such as :8443, and
        // any user info are all refused, even when the host matches. The host comparison ignores
        // case, as DNS does.
        return Uri.TryCreate(url, UriKind.Absolute, out var uri)
               && uri.Scheme == Uri.UriSchemeHttps
               && uri.IsDefaultPort
               && uri.UserInfo.Length == 0
               && uri.Host.Equals(expectedHost, StringComparison.OrdinalIgnoreCase);
    }
}
