/*
 * String constants that name GoCardless calls for error messages, one lowercase phrase per call. A
 * constant's name and its text need not match: CreateFlow reads "create billing request flow".
 */
namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure;

/// Names a call for error messages.
internal static class GoCardlessOperations
{
    /// <summary>
    /// Texts follow a verb-then-object pattern, such as "cancel mandate" or "list refunds", so a
    /// new entry reads alike in messages.
    /// </summary>
    public const string CreateBillingRequest = "create billing request";
    public const string CreateFlow = "create billing request flow";
    public const string GetBillingRequest = "get billing request";
    public const string GetPayment = "get payment";
    public const string CreateRefund = "create refund";
    public const string GetRefund = "get refund";
    public const string ListRefunds = "list refunds";
    public const string CreateMandateRequest = "create mandate request";
    public const string CreateCustomer = "create customer";
    public const string GetCustomer = "get customer";
    public const string UpdateCustomer = "update customer";
    public const string GetMandate = "get mandate";
    public const string ListMandates = "list mandates";
    public const string ListBankAccounts = "list bank accounts";
    public const string CancelMandate = "cancel mandate";
    /// <summary>
    /// The text "create mandate payment" pairs with IGoCardlessApi.CreateMandatePaymentAsync.
    /// </summary>
    public const string CreateMandatePayment = "create mandate payment";
    public const string ListPayments = "list payments";
    public const string ListBillingRequests = "list billing requests";
    public const string CancelBillingRequest = "cancel billing request";
    public const string CancelPayment = "cancel payment";
    public const string ListCreditors = "list creditors";
}
