using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Payment;
using Renrelia.Hostpanel.Plugins.GoCardless.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.GoCardless.Domain;
using Renrelia.Hostpanel.Plugins.GoCardless.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Application;

/// <summary>
/// Cancels the charge behind a gateway order. GoCardless moves one payment per
/// billing request and, from the moment it asks the bank, only the bank can
/// stop it.
/// </summary>
internal sealed class GoCardlessCancellation
{
    private readonly IGoCardlessApi _api;

    public GoCardlessCancellation(IGoCardlessApi api) => _api = api;

    /// <param name="gatewayOrderId">The BRQ id stamped on the order at authorize time.</param>
    public async Task<PaymentCancelResult> CancelAsync(string gatewayOrderId, CancellationToken ct)
    {
        // A blank id throws before GoCardless is asked anything.
        ArgumentException.ThrowIfNullOrWhiteSpace(gatewayOrderId);

        var billingRequest = await _api.GetBillingRequestAsync(gatewayOrderId, ct);
        if (!billingRequest.IsFor(gatewayOrderId))
        {
            // The same rule as the webhook: an answer that does not name the
            // thing asked about must never stop it.
            throw new InvalidOperationException(
                "GoCardless: the answer is not for the billing request that was asked for, so nothing is cancelled.");
        }

        switch (GoCardlessStatusWords.Parse(billingRequest.Status, GoCardlessBillingRequestStatus.Unknown))
        {
            case GoCardlessBillingRequestStatus.Cancelled:
                return new PaymentCancelResult(
                    PaymentCancelOutcome.AlreadyCancelled, gatewayOrderId);

            case
                GoCardlessBillingRequestStatus.Pending
                or GoCardlessBillingRequestStatus.ReadyToFulfil:
                {
                    // Nobody has been sent to the bank, so cancelling the
                    // request that names the mandate is enough.
                    var cancelled = await _api.CancelBillingRequestAsync(gatewayOrderId, ct);
                    // A refused cancel is reported as TooLate and carries no id.
                    return cancelled
                        ? new PaymentCancelResult(
                            PaymentCancelOutcome.Cancelled, gatewayOrderId)
                        : new PaymentCancelResult(PaymentCancelOutcome.TooLate);
                }

            case GoCardlessBillingRequestStatus.Fulfilling:
                // The request is being fulfilled and is beyond the point a
                // billing request can be cancelled.
                return new PaymentCancelResult(PaymentCancelOutcome.TooLate);

            // Once the request is fulfilled, the payment it made decides whether anything can
            // still be stopped.
            case GoCardlessBillingRequestStatus.Fulfilled:
                return await CancelPaymentOfAsync(billingRequest, ct);

            case GoCardlessBillingRequestStatus.Unknown:
                throw new InvalidOperationException(
                    "GoCardless: the billing request has a status this plugin does not know, so nothing is cancelled.");

            default:
                throw new ArgumentOutOfRangeException(nameof(billingRequest), "Unknown billing request status.");
        }
    }

    private async Task<PaymentCancelResult> CancelPaymentOfAsync(
        GoCardlessBillingRequest billingRequest,
        CancellationToken ct)
    {
        // A fulfilled request that names no payment leaves nothing this plugin can cancel, so it
        // is reported as TooLate rather than treated as an error.
        if (string.IsNullOrEmpty(billingRequest.PaymentId))
        {
            return new PaymentCancelResult(PaymentCancelOutcome.TooLate);
        }

        var paymentId = billingRequest.PaymentId;
        var payment = await _api.GetPaymentAsync(paymentId, ct);
        if (!payment.IsFor(paymentId))
        {
            // The same rule as the webhook: an answer that does not name the
            // thing asked about must never stop it.
            throw new InvalidOperationException(
                "GoCardless: the answer is not for the payment that was asked for, so nothing is cancelled.");
        }

        // Only PendingSubmission leads to a cancel call. Every other known status answers without
        // changing anything at GoCardless.
        switch (GoCardlessStatusWords.Parse(payment.Status, GoCardlessPaymentStatus.Unknown))
        {
            case GoCardlessPaymentStatus.Cancelled:
                // This result carries the payment id, while the billing request branches carry the
                // BRQ id.
                return new PaymentCancelResult(PaymentCancelOutcome.AlreadyCancelled, paymentId);

            case GoCardlessPaymentStatus.PendingSubmission:
            {
                // Still held back. Cancelling before the bank has been asked
                // keeps the charge from ever being collected.
                var cancelled = await _api.CancelPaymentAsync(paymentId, ct);
                // As with the billing request, a refused cancel becomes TooLate with no id.
                return cancelled
                    ? new PaymentCancelResult(PaymentCancelOutcome.Cancelled, paymentId)
                    : new PaymentCancelResult(PaymentCancelOutcome.TooLate);
            }

            case
                GoCardlessPaymentStatus.PendingCustomerApproval
                or GoCardlessPaymentStatus.Submitted
                or GoCardlessPaymentStatus.Confirmed
                or GoCardlessPaymentStatus.PaidOut
                or GoCardlessPaymentStatus.CustomerApprovalDenied
                or GoCardlessPaymentStatus.Failed
                or GoCardlessPaymentStatus.ChargedBack:
                // Past the point a payment can be cancelled, or not waiting on the
                // payer.
                return new PaymentCancelResult(PaymentCancelOutcome.TooLate);

            case GoCardlessPaymentStatus.Unknown:
                throw new InvalidOperationException(
                    "GoCardless: the payment has a status this plugin does not know, so nothing is cancelled.");

            default:
                throw new ArgumentOutOfRangeException(nameof(payment), "Unknown payment status.");
        }
    }
}
