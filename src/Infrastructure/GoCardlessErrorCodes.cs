namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure;

/// <summary>
/// Single source of truth for GoCardless error-body code vocabulary.
/// </summary>
internal static class GoCardlessErrorCodes
{
    public const string InvalidApiUsage = "invalid_api_usage";
    public const string ResourceNotFound = "resource_not_found";
    public const string IdempotentCreationConflict = "idempotent_creation_conflict";

    /// <summary>Conflict state reported under <c>invalid_state</c>.</summary>
    public const string InvalidState = "invalid_state";

    /// <summary>Cancellation-endpoint sub-bucket — explicit "your cancellation attempt failed" signal.</summary>
    public const string CancellationFailed = "cancellation_failed";

    // Upper bound on the length of an accepted code.
    private const int MaxLength = 64;

    /// <summary>
    /// Returns <paramref name="code"/> when it matches the GoCardless wire shape (1..64 chars,
    /// lowercase ASCII letters / digits / underscore); <c>null</c> otherwise.
    /// </summary>
    public static string? Accept(string? code)
    {
        // Null, empty and over-long codes are rejected before the character scan, so a huge body
        // value is never walked.
        if (string.IsNullOrEmpty(code) || code.Length > MaxLength)
        {
            return null;
        }

        // Only lowercase ASCII letters, digits and underscore pass, so "Invalid_State" or
        // "invalid-state" returns null rather than a near match.
        return code.All(static c => (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '_')
            ? code
            : null;
    }
}
