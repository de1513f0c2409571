// Stand-in for the host panel's plug-in SDK (Hostpanel.Sdk.Plugins.Payment): only the members the plug-in calls.
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.StoredCredentials;

namespace Hostpanel.Sdk.Plugins.Payment;

/// <summary>A gateway the host sends buyers to, reads back, and refunds through.</summary>
public interface IPaymentPlugin
{
    /// <summary>The ISO 4217 numeric code of the currency the gateway takes.</summary>
    string CurrencyCode { get; }

    Task<PaymentSession> CreatePaymentAsync(PaymentInstruction instruction, CancellationToken ct);

    Task<GatewayPaymentStatus> GetStatusAsync(string gatewayOrderId, CancellationToken ct);

    /// <summary>Returns the gateway's id of the refund.</summary>
    Task<string> RefundAsync(RefundInstruction instruction, CancellationToken ct);
}

/// <summary>A gateway that can close an order's open charge.</summary>
public interface IPaymentCancelPlugin
{
    Task<PaymentCancelResult> CancelPaymentAsync(string gatewayOrderId, CancellationToken ct);
}

/// <summary>One order to be paid on the gateway's hosted page.</summary>
public sealed record PaymentInstruction
{
    public required string OrderNumber { get; init; }
    public required long AmountMinor { get; init; }
    public required string ReturnUrl { get; init; }
    public string? Description { get; init; }
    public bool SavePaymentMethod { get; init; }
    public string? CustomerRef { get; init; }
    public string? PayerEmail { get; init; }
    public string? Language { get; init; }
    public string? PayerName { get; init; }
    public string? PayerPhone { get; init; }
    public string? BillingCountry { get; init; }
}

/// <summary>The gateway's id for the order and where the buyer is sent.</summary>
public sealed record PaymentSession(string GatewayOrderId, string RedirectUrl);

/// <summary>How an order stands; money and the saved method only on a settled one.</summary>
public sealed record GatewayPaymentStatus(
    GatewayPaymentState State,
    string? TransactionId,
    string? RawStatus,
    long? AmountMinor,
    string? Currency,
    SavedMethod? SavedMethod);

/// <summary>A refund of part or all of an order, with what the host has refunded before.</summary>
public sealed record RefundInstruction
{
    public required string GatewayOrderId { get; init; }
    public required string RefundId { get; init; }
    public required long AmountMinor { get; init; }
    public long AlreadyRefundedMinor { get; init; }
}

/// <summary>What a cancel came to, and the id of what was cancelled where there is one.</summary>
public sealed record PaymentCancelResult(PaymentCancelOutcome Outcome, string? CancelledId = null);
