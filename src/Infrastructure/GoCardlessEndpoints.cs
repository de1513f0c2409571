using System;
using Renrelia.Hostpanel.Plugins.GoCardless.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure;

/// <summary>
/// The GoCardless paths, built in one place. The GoCardless-Version is declared once on the
/// client, so every path here is the version-neutral form.
/// </summary>
internal static class GoCardlessEndpoints
{
    /// <summary>Joins a collection path to the id of one of its resources.</summary>
    private const string PathSeparator = "/";

    /// <summary>
    /// Each path begins with "/" because the base addresses end without one and the client joins
    /// them as plain strings.
    /// </summary>
    public const string BillingRequests = "/billing_requests";
    public const string BillingRequestFlows = "/billing_request_flows";
    public const string Refunds = "/refunds";
    public const string Payments = "/payments";
    public const string Customers = "/customers";

    /// <summary>
    /// A read that needs nothing of the account beyond its own credential, so the connection
    /// check confirms the credential is accepted as well as reachable.
    /// </summary>
    public const string CreditorProbe = "/creditors?limit=1";

    /// <summary>
    /// This is appended to a resource path, so Mandate("abc") gives "/mandates/abc/actions/cancel".
    /// </summary>
    private const string CancelAction = "/actions/cancel";
    private const string Mandates = "/mandates";
    private const string BankAccounts = "/customer_bank_accounts";

    /// <summary>The size asked of every list read.</summary>
    private const int ListLimit = 500;

    private const string LiveBaseAddress = "https://api.gocardless.com";
    private const string SandboxBaseAddress = "https://api-sandbox.gocardless.com";

    /// <summary>The size asked of the per-payment refund listing.</summary>
    private const int RefundListLimit = 500;

    /// <summary>
    /// An undefined mode throws ArgumentOutOfRangeException, which SendAsync does not turn into a
    /// GoCardlessApiException.
    /// </summary>
    public static string BaseAddress(GoCardlessMode mode) => mode switch
    {
        GoCardlessMode.Sandbox => SandboxBaseAddress,
        GoCardlessMode.Live => LiveBaseAddress,
        _ => throw new ArgumentOutOfRangeException(nameof(mode), mode, "Unknown GoCardless mode."),
    };

    /// <summary>
    /// Escaping keeps an id that contains "/" or "?" inside one path segment, for example "a/b"
    /// becomes "a%2Fb".
    /// </summary>
    public static string BillingRequest(string billingRequestId) =>
        BillingRequests + PathSeparator + Uri.EscapeDataString(billingRequestId);

    public static string Payment(string paymentId) =>
        Payments + PathSeparator + Uri.EscapeDataString(paymentId);

    public static string Refund(string refundId) =>
        Refunds + PathSeparator + Uri.EscapeDataString(refundId);

    /// <summary>
    /// The query names are the GoCardlessMembers ones, plain "payment" and "limit".
    /// </summary>
    public static string RefundList(string paymentId) =>
        $"{Refunds}?{GoCardlessMembers.Payment}={Uri.EscapeDataString(paymentId)}&{GoCardlessMembers.Limit}={RefundListLimit}";

    public static string Customer(string customerId) =>
        Customers + PathSeparator + Uri.EscapeDataString(customerId);

    public static string Mandate(string mandateId) =>
        Mandates + PathSeparator + Uri.EscapeDataString(mandateId);

    public static string MandateCancel(string mandateId) =>
        Mandate(mandateId) + CancelAction;

    public static string PaymentCancel(string paymentId) =>
        Payment(paymentId) + CancelAction;

    public static string BillingRequestCancel(string billingRequestId) =>
        BillingRequest(billingRequestId) + CancelAction;

    public static string MandateList(string customerId) =>
        $"{Mandates}?{CustomerFilter(customerId)}&{GoCardlessMembers.Limit}={ListLimit}";

    public static string BankAccountList(string customerId) =>
        $"{BankAccounts}?{CustomerFilter(customerId)}&{GoCardlessMembers.Limit}={ListLimit}";

    /// <summary>
    /// The cursor is added only when it is not null. An empty string still adds "&amp;after=" with
    /// no value.
    /// </summary>
    public static string PaymentList(string customerId, string? after) =>
        $"{Payments}?{CustomerFilter(customerId)}&{GoCardlessMembers.Limit}={ListLimit}"
        + (after is null ? string.Empty : $"&{GoCardlessMembers.After}={Uri.EscapeDataString(after)}");

    public static string BillingRequestList(string customerId, string? after) =>
        $"{BillingRequests}?{CustomerFilter(customerId)}&{GoCardlessMembers.Limit}={ListLimit}"
        + (after is null ? string.Empty : $"&{GoCardlessMembers.After}={Uri.EscapeDataString(after)}");

    // Every customer-scoped list read filters the same way; the value is escaped into the query
    // string, not concatenated raw, so a client id carrying a separator cannot reach the next
    // parameter.
    private static string CustomerFilter(string customerId) =>
        "customer=" + Uri.EscapeDataString(customerId);
}
