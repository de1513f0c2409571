/*
 * Turns the lowercase status and event words GoCardless sends into this plugin's enum values, so a
 * word it does not know cannot pass for a known state. Each table is built once when the class is
 * first used and only read after that, so there is no state to lock or reset between calls. The
 * Parse overloads share one name, and the type of the fallback value picks both the table and the
 * return type. Every overload goes through Read, which returns the caller's fallback for a null or
 * unlisted word instead of throwing.
 */
using Renrelia.Hostpanel.Plugins.GoCardless.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Domain;

/// <summary>
/// Reads the status words GoCardless sends into the vocabulary this plugin keeps.
/// Only GoCardlessApi reads a GoCardless body, so the translation lives in Domain,
/// where the tests reach it, instead of being copied beside every caller.
/// </summary>
internal static class GoCardlessStatusWords
{
    /// <summary>
    /// The ordinal comparer matches exact bytes: "paid_out" gives PaidOut, while "Paid_Out" or
    /// "PAID_OUT" gives the caller's fallback.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, GoCardlessPaymentStatus> PaymentWords =
        new Dictionary<string, GoCardlessPaymentStatus>(StringComparer.Ordinal)
        {
            ["pending_customer_approval"] = GoCardlessPaymentStatus.PendingCustomerApproval,
            ["pending_submission"] = GoCardlessPaymentStatus.PendingSubmission,
            ["submitted"] = GoCardlessPaymentStatus.Submitted,
            ["confirmed"] = GoCardlessPaymentStatus.Confirmed,
            ["paid_out"] = GoCardlessPaymentStatus.PaidOut,
            ["cancelled"] = GoCardlessPaymentStatus.Cancelled,
            ["customer_approval_denied"] = GoCardlessPaymentStatus.CustomerApprovalDenied,
            ["failed"] = GoCardlessPaymentStatus.Failed,
            ["charged_back"] = GoCardlessPaymentStatus.ChargedBack,
        };

    /// <summary>
    /// CancelAsync passes Unknown as the fallback, so a word missing here makes it throw instead of
    /// cancelling. For example, "fulfilling" maps to Fulfilling, which it reports as too late to
    /// cancel.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, GoCardlessBillingRequestStatus> BillingRequestWords =
        new Dictionary<string, GoCardlessBillingRequestStatus>(StringComparer.Ordinal)
        {
            ["pending"] = GoCardlessBillingRequestStatus.Pending,
            ["ready_to_fulfil"] = GoCardlessBillingRequestStatus.ReadyToFulfil,
            ["fulfilling"] = GoCardlessBillingRequestStatus.Fulfilling,
            ["fulfilled"] = GoCardlessBillingRequestStatus.Fulfilled,
            ["cancelled"] = GoCardlessBillingRequestStatus.Cancelled,
        };

    /// <summary>
    /// The same word can mean something different per resource, so each resource keeps its own
    /// table. "cancelled" here gives a refund value, never a payment one.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, GoCardlessRefundStatus> RefundWords =
        new Dictionary<string, GoCardlessRefundStatus>(StringComparer.Ordinal)
        {
            ["created"] = GoCardlessRefundStatus.Created,
            ["pending_submission"] = GoCardlessRefundStatus.PendingSubmission,
            ["submitted"] = GoCardlessRefundStatus.Submitted,
            ["paid"] = GoCardlessRefundStatus.Paid,
            ["cancelled"] = GoCardlessRefundStatus.Cancelled,
            ["bounced"] = GoCardlessRefundStatus.Bounced,
            ["funds_returned"] = GoCardlessRefundStatus.FundsReturned,
        };

    /// <summary>
    /// Twelve mandate words; any other mandate state reads as the fallback.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, GoCardlessMandateStatus> MandateWords =
        new Dictionary<string, GoCardlessMandateStatus>(StringComparer.Ordinal)
        {
            ["pending_customer_approval"] = GoCardlessMandateStatus.PendingCustomerApproval,
            ["pending_submission"] = GoCardlessMandateStatus.PendingSubmission,
            ["submitted"] = GoCardlessMandateStatus.Submitted,
            ["active"] = GoCardlessMandateStatus.Active,
            ["suspended_by_payer"] = GoCardlessMandateStatus.SuspendedByPayer,
            ["failed"] = GoCardlessMandateStatus.Failed,
            ["cancelled"] = GoCardlessMandateStatus.Cancelled,
            ["expired"] = GoCardlessMandateStatus.Expired,
            ["consumed"] = GoCardlessMandateStatus.Consumed,
            ["blocked"] = GoCardlessMandateStatus.Blocked,
            ["transferred"] = GoCardlessMandateStatus.Transferred,
            ["reinstatement_in_progress"] = GoCardlessMandateStatus.ReinstatementInProgress,
        };

    /// <summary>
    /// Only two resources are listed. A third, such as "mandates", reads as the fallback, which
    /// fails both resource checks in GoCardlessWebhookEvent unless the fallback is one of these two
    /// values.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, GoCardlessEventResource> EventResourceWords =
        new Dictionary<string, GoCardlessEventResource>(StringComparer.Ordinal)
        {
            ["billing_requests"] = GoCardlessEventResource.BillingRequests,
            ["payments"] = GoCardlessEventResource.Payments,
        };

    /// <summary>
    /// An action word means something only together with its resource. "fulfilled" on a payment
    /// event gives no order and no payment to check.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, GoCardlessEventAction> EventActionWords =
        new Dictionary<string, GoCardlessEventAction>(StringComparer.Ordinal)
        {
            ["fulfilled"] = GoCardlessEventAction.Fulfilled,
            ["cancelled"] = GoCardlessEventAction.Cancelled,
            ["failed"] = GoCardlessEventAction.Failed,
            ["charged_back"] = GoCardlessEventAction.ChargedBack,
        };

    /// <summary>
    /// Reads the words that are known and gives back <paramref name="unknown"/> for
    /// any other, and for a body with no status on it.
    /// </summary>
    public static GoCardlessPaymentStatus Parse(string? raw, GoCardlessPaymentStatus unknown) =>
        Read(PaymentWords, raw, unknown);

    /// <summary>
    /// The fallback is returned as it is, so callers choose their own unknown value. CancelAsync
    /// passes Unknown and then throws on it.
    /// </summary>
    public static GoCardlessBillingRequestStatus Parse(string? raw, GoCardlessBillingRequestStatus unknown) =>
        Read(BillingRequestWords, raw, unknown);

    public static GoCardlessRefundStatus Parse(string? raw, GoCardlessRefundStatus unknown) =>
        Read(RefundWords, raw, unknown);

    public static GoCardlessMandateStatus Parse(string? raw, GoCardlessMandateStatus unknown) =>
        Read(MandateWords, raw, unknown);

    /// <summary>
    /// Reads the resource name a webhook event carries, or
    /// <paramref name="unknown"/> when GoCardless names one this plugin does not cover.
    /// </summary>
    public static GoCardlessEventResource Parse(string? raw, GoCardlessEventResource unknown) =>
        Read(EventResourceWords, raw, unknown);

    public static GoCardlessEventAction Parse(string? raw, GoCardlessEventAction unknown) =>
        Read(EventActionWords, raw, unknown);

    /// <summary>
    /// The null check comes first because a dictionary lookup with a null key throws. Words are not
    /// trimmed, so " paid" also gives the fallback.
    /// </summary>
    private static TEnum Read<TEnum>(
        IReadOnlyDictionary<string, TEnum> words,
        string? raw,
        TEnum unknown)
        where TEnum : struct, Enum =>
        raw is not null && words.TryGetValue(raw, out var value) ? value : unknown;
}
