/*
 * Carries a failed GoCardless call as one exception holding the failure kind, the HTTP status, and
 * the error body's code, reason and conflicting resource id. The message is built from every value
 * except the id. The predicate properties classify the failure from the stored values, so callers
 * can branch without reparsing the body.
 */
using System.Net;
using Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Exceptions.Enums;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Exceptions;

internal sealed class GoCardlessApiException : Exception
{
    public GoCardlessApiException(
        string operation,
        GoCardlessFailureKind kind,
        HttpStatusCode? httpStatus = null,
        string? errorType = null,
        string? reason = null,
        string? conflictingResourceId = null) : base(BuildMessage(operation, kind, httpStatus, errorType, reason))
    {
        Kind                 = kind;
        HttpStatus           = httpStatus;
        ErrorType            = errorType;
        Reason               = reason;
        ConflictingResourceId = conflictingResourceId;
    }

    public GoCardlessFailureKind Kind { get; }
    public HttpStatusCode? HttpStatus { get; } // null when no HTTP response
    public string? ErrorType { get; } // GoCardless `code` field
    public string? Reason { get; } // GoCardless `reason` field
    public string? ConflictingResourceId { get; }

    /// <summary>GoCardless 404 carrying <c>resource_not_found</c>.</summary>
    public bool IsResourceNotFound
        => HttpStatus == HttpStatusCode.NotFound
           && ErrorType == GoCardlessErrorCodes.InvalidApiUsage
           && Reason == GoCardlessErrorCodes.ResourceNotFound;

    /// <summary>
    /// True for every 422 whatever its code, so a 422 cancellation refusal also reports an invalid
    /// request.
    /// </summary>
    public bool IsInvalidRequest
        => HttpStatus == HttpStatusCode.UnprocessableEntity;

    /// <summary>
    /// Cancellation-refusal shape: a 409 or 422 carrying <c>invalid_state</c> or
    /// <c>cancellation_failed</c>. Idempotent-creation conflicts are excluded.
    /// </summary>
    public bool IsCancellationRefused
        => HttpStatus is HttpStatusCode.Conflict or HttpStatusCode.UnprocessableEntity
           && IdempotentConflictResourceId is null
           && (ErrorType == GoCardlessErrorCodes.InvalidState
               || Reason == GoCardlessErrorCodes.CancellationFailed);

    /// <summary>
    /// Yields the stored id only for a 409 whose reason is idempotent_creation_conflict; any other
    /// response gives null even when an id was stored. A non-null result keeps
    /// IsCancellationRefused false.
    /// </summary>
    public string? IdempotentConflictResourceId
    {
        get
        {
            if (HttpStatus != HttpStatusCode.Conflict) return null;
            if (Reason != GoCardlessErrorCodes.IdempotentCreationConflict) return null;
            return ConflictingResourceId;
        }
    }

    /// <summary>
    /// Example: operation "create payment", VendorError, HTTP 422, errorType "invalid_state" and no
    /// reason give "GoCardless create payment failed: refused, HTTP 422 UnprocessableEntity
    /// (invalid_state)."; a timeout with no status and no details gives "GoCardless create payment
    /// failed: timed out."
    /// </summary>
    private static string BuildMessage(
        string operation,
        GoCardlessFailureKind kind,
        HttpStatusCode? httpStatus,
        string? errorType,
        string? reason)
    {
        var statusSegment = httpStatus is { } status
            ? $", HTTP {(int)status} {status}"
            : string.Empty;

        // Null or empty parts are dropped, so the parentheses appear only when a code or reason is
        // present, with the code first.
        var detailParts = new[] { errorType, reason }.Where(static s => !string.IsNullOrEmpty(s));
        var detailSegment = detailParts.Any() switch
        {
            true => " (" + string.Join(", ", detailParts) + ")",
            false => string.Empty,
        };

        return $"GoCardless {operation} failed: {Describe(kind)}{statusSegment}{detailSegment}.";
    }

    /// <summary>
    /// An unlisted kind throws here, during the base constructor call, so no GoCardlessApiException
    /// is created for it.
    /// </summary>
    private static string Describe(GoCardlessFailureKind kind) => kind switch
    {
        GoCardlessFailureKind.VendorError      => "refused",
        GoCardlessFailureKind.UnreadableBody   => "unreadable answer",
        GoCardlessFailureKind.Timeout          => "timed out",
        GoCardlessFailureKind.Transport        => "could not be reached",
        GoCardlessFailureKind.RedirectedAway   => "answered from another address",
        GoCardlessFailureKind.RateLimited      => "rate limited",
        GoCardlessFailureKind.ServerError      => "server error",
        _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, "Unknown GoCardless failure kind."),
    };
}
