/*
 * String constants for JSON member names, gathered under one class. Most values are snake_case,
 * but five are camelCase, so a value cannot be derived from its constant's name by one rule.
 * Changing a value changes the member matched or emitted, not merely a label.
 */
namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure;

/// A JSON member a value is read from or written to. One place per name.
internal static class GoCardlessMembers
{
    /// <summary>
    /// Plural names, such as billing_requests for BillingRequests, sit beside the singular forms
    /// further down; use the spelling the JSON at hand carries, since the two differ.
    /// </summary>
    public const string BillingRequests = "billing_requests";

    public const string BillingRequestFlows = "billing_request_flows";

    public const string Payments = "payments";

    public const string Refunds = "refunds";

    /// The thing a payment and a mandate are taken against.
    public const string Customers = "customers";

    /// The direct debit that an instruction is collected under.
    public const string Mandates = "mandates";

    public const string CustomerBankAccounts = "customer_bank_accounts";

    public const string Creditors = "creditors";

    /// <summary>
    /// Singular member names; several pair with a plural above, e.g. Mandate is mandate while
    /// Mandates is mandates.
    /// </summary>
    public const string Customer = "customer";
    public const string Mandate = "mandate";
    public const string MandateRequest = "mandate_request";
    public const string MandateRequestMandate = "mandate_request_mandate";
    public const string CustomerBankAccount = "customer_bank_account";
    public const string BankName = "bank_name";
    public const string AccountNumberEnding = "account_number_ending";
    public const string Email = "email";
    public const string GivenName = "given_name";
    public const string FamilyName = "family_name";
    public const string CountryCode = "country_code";
    public const string PhoneNumber = "phone_number";
    public const string Language = "language";
    public const string PrefilledCustomer = "prefilled_customer";

    /// <summary>
    /// These three are camelCase, as are OrderNumber and RefundId below: clientReference, not
    /// client_reference, so a snake_case rewrite would change the member matched.
    /// </summary>
    public const string ClientReference = "clientReference";
    public const string DefaultMandate = "defaultMandate";
    public const string ChargeKey = "chargeKey";

    public const string Events = "events";
    public const string ResourceType = "resource_type";
    public const string Action = "action";
    public const string Id = "id";
    public const string Status = "status";
    public const string Links = "links";
    public const string Metadata = "metadata";
    public const string Amount = "amount";
    public const string AmountRefunded = "amount_refunded";
    public const string Currency = "currency";
    public const string Description = "description";
    public const string PaymentRequest = "payment_request";

    public const string FallbackEnabled = "fallback_enabled";

    public const string PaymentRequestPayment = "payment_request_payment";
    public const string BillingRequest = "billing_request";
    public const string RedirectUri = "redirect_uri";
    public const string ExitUri = "exit_uri";
    public const string AuthorisationUrl = "authorisation_url";
    public const string Payment = "payment";
    public const string TotalAmountConfirmation = "total_amount_confirmation";
    /// <summary>
    /// camelCase again, unlike the snake_case neighbours around them.
    /// </summary>
    public const string OrderNumber = "orderNumber";
    public const string RefundId = "refundId";

    /// <summary>
    /// Error and Errors differ by one letter yet are distinct members; choose by the exact name in
    /// the JSON.
    /// </summary>
    public const string Meta = "meta";
    public const string Cursors = "cursors";
    public const string After = "after";
    public const string Limit = "limit";
    public const string Error = "error";
    public const string Type = "type";
    public const string Errors = "errors";
    public const string Reason = "reason";
    public const string ConflictingResourceId = "conflicting_resource_id";
}
