using Hostpanel.Sdk.Plugins.Payment;
using Renrelia.Hostpanel.Plugins.GoCardless.Domain;
using Renrelia.Hostpanel.Plugins.GoCardless.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Application.Interfaces;

/// What this plugin does to GoCardless. The infrastructure implements it against
/// the API; the handlers only ever see this.
internal interface IGoCardlessApi
{
    /// Begins the mandate that a plan will be taken against.
    /// [instruction] is the commitment the customer is shown; [currency] is the
    /// currency it is taken in.
    Task<GoCardlessBillingRequest> CreateBillingRequestAsync(
        PaymentInstruction instruction, GoCardlessCurrency currency, bool bankDebitFallback,
        string idempotencyKey, CancellationToken ct);

    /// The hosted pages the customer is sent to; GoCardless returns the address
    /// to read them from. [returnUrl] is where GoCardless sends the customer once
    /// they are done.
    Task<string> CreateFlowAsync(string billingRequestId, string returnUrl,
        GoCardlessPrefill prefill, CancellationToken ct);

    /// <summary>
    /// Unlike CreateBillingRequestAsync, this takes no idempotency key.
    /// </summary>
    Task<GoCardlessBillingRequest> CreateMandateRequestAsync(string customerId, GoCardlessCurrency currency,
        CancellationToken ct);

    /// A new GoCardless customer. The [clientReference] is the host's own
    /// reference for the client; the answer is the new customer's id.
    Task<string> CreateCustomerAsync(string clientReference, string email, string idempotencyKey, CancellationToken ct);

    /// <summary>
    /// The result may be null, and callers must allow for that.
    /// </summary>
    Task<GoCardlessCustomer?> GetCustomerAsync(string customerId, CancellationToken ct);

    Task SetDefaultMandateAsync(string customerId, string mandateId, CancellationToken ct);

    /// <summary>
    /// The result may be null, like GetCustomerAsync.
    /// </summary>
    Task<GoCardlessMandate?> GetMandateAsync(string mandateId, CancellationToken ct);

    /// <summary>
    /// Returns all of a customer's mandates at once, with no cursor.
    /// </summary>
    Task<IReadOnlyList<GoCardlessMandate>> ListMandatesAsync(string customerId, CancellationToken ct);

    Task<IReadOnlyList<GoCardlessBankAccount>> ListBankAccountsAsync(string customerId, CancellationToken ct);

    /// Cancels the mandate through the API.
    Task<bool> CancelMandateAsync(string mandateId, CancellationToken ct);

    /// Takes a charge against an existing mandate.
    Task<GoCardlessPayment> CreateMandatePaymentAsync(string mandateId, long amountMinor,
        GoCardlessCurrency currency, string description, string chargeKey, string idempotencyKey,
        CancellationToken ct);

    /// One page of a customer's payments. [after] is the cursor the previous page
    /// returned.
    Task<GoCardlessPaymentPage> ListPaymentsAsync(string customerId, string? after, CancellationToken ct);

    /// One page of a customer's billing requests.
    Task<GoCardlessBillingRequestPage> ListBillingRequestsAsync(string customerId, string? after, CancellationToken ct);

    /// <summary>
    /// The bool is the outcome, and callers must check it.
    /// </summary>
    Task<bool> CancelBillingRequestAsync(string billingRequestId, CancellationToken ct);

    /// Cancels a charge that has not been taken yet.
    Task<bool> CancelPaymentAsync(string paymentId, CancellationToken ct);

    /// Asks GoCardless whether the configured access token works for the
    /// configured mode.
    Task<GoCardlessConnectionState> CheckConnectionAsync(CancellationToken ct);

    /// <summary>
    /// Not nullable, unlike GetMandateAsync.
    /// </summary>
    Task<GoCardlessBillingRequest> GetBillingRequestAsync(string billingRequestId, CancellationToken ct);

    /// <summary>
    /// Not nullable, unlike GetMandateAsync.
    /// </summary>
    Task<GoCardlessPayment> GetPaymentAsync(string paymentId, CancellationToken ct);

    /// Refunds part or all of a payment. [totalAmountConfirmation] is the total
    /// refunded on the payment once this refund is made.
    Task<GoCardlessRefund> CreateRefundAsync(string paymentId, long amountMinor, long totalAmountConfirmation,
        string hostRefundId, string idempotencyKey, CancellationToken ct);

    /// <summary>
    /// Takes no cursor, unlike the payment and billing request lists.
    /// </summary>
    Task<GoCardlessRefundPage> ListRefundsAsync(string paymentId, CancellationToken ct);
}
