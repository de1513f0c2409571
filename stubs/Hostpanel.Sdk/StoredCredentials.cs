// Stand-in for the host panel's plug-in SDK (Hostpanel.Sdk.Plugins.StoredCredentials): only the members the plug-in calls.
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.StoredCredentials;

/// <summary>A gateway that keeps payment methods for a customer and charges them without the buyer there.</summary>
public interface IStoredCredentialPlugin
{
    Task<CredentialCustomerResult> EnsureCustomerAsync(CredentialCustomerContext context, CancellationToken ct);

    Task<SaveMethodSession> BeginSaveMethodAsync(SaveMethodContext context, CancellationToken ct);

    Task<SavedMethodResult> CompleteSaveMethodAsync(string sessionId, CancellationToken ct);

    Task<StoredChargeResult> ChargeAsync(StoredChargeInstruction instruction, CancellationToken ct);

    Task<StoredChargeLookup> FindChargeAsync(string customerRef, string? idempotencyKey, CancellationToken ct);

    Task<IReadOnlyList<SavedMethod>> ListMethodsAsync(string customerRef, CancellationToken ct);

    Task SetDefaultMethodAsync(string customerRef, string methodRef, CancellationToken ct);

    Task RemoveMethodAsync(string customerRef, string methodRef, CancellationToken ct);
}

/// <summary>The host's client a gateway customer is made for.</summary>
public sealed record CredentialCustomerContext
{
    public required string ClientReference { get; init; }
    public string? Email { get; init; }
}

public sealed record CredentialCustomerResult(string CustomerRef);

/// <summary>A method to be saved on the gateway's hosted page.</summary>
public sealed record SaveMethodContext
{
    public required string CustomerRef { get; init; }
    public required string ReturnUrl { get; init; }
}

public sealed record SaveMethodSession(string SessionId, SaveMethodMode Mode, string? ClientSecret, string? RedirectUrl);

public sealed record SavedMethodResult(bool Saved, SavedMethod? Method);

/// <summary>A method the host can charge again, as the host lists it.</summary>
public sealed record SavedMethod(
    string Reference,
    string? BankName,
    string? BankAccountNumberEnding,
    long SavedAtUnixSecondsUtc,
    long SavedAtUnixMillisecondsUtc,
    bool IsDefault)
{
    public SavedMethodKind Kind { get; init; }
}

/// <summary>A charge against a saved method; the key finds it again after a lost answer.</summary>
public sealed record StoredChargeInstruction
{
    public required string CustomerRef { get; init; }
    public required string MethodRef { get; init; }
    public required long AmountMinor { get; init; }
    public required string Currency { get; init; }
    public required string IdempotencyKey { get; init; }
    public string InvoiceReference { get; init; } = "";
}

public sealed record StoredChargeResult(
    StoredChargeOutcome Outcome, string? TransactionId, long? AmountMinor, string? Currency, string? Details);

public sealed record StoredChargeLookup(
    bool Found, StoredChargeOutcome? Outcome, string? TransactionId, long? AmountMinor, string? Currency, string? ErrorMessage);
