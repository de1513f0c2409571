using System;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Payment;
using Renrelia.Hostpanel.Plugins.GoCardless.Domain;
using Renrelia.Hostpanel.Plugins.GoCardless.Domain.Enums;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Application;

/// <summary>
/// Maps a GoCardless payment answer onto the host panel's payment verdict.
///
/// <para>
/// The mapping is not one payment status with a different name. A host must
/// never mistake money still moving through the scheme for a payment it can
/// count, so the verdict is decided here, once, and the charge and the
/// redirect confirmation both use it. Anything that could move in either
/// direction reads as pending and is asked again: the host records a
/// reversal on a later answer as it would on any other.
/// </para>
///
/// <para>
/// Money is read only from a payment that is confirmed or paid out. Before
/// that the amount can still legitimately change, so a figure written down
/// early would not be a figure at all.
/// </para>
/// </summary>
internal static class GoCardlessPaymentStatusMapper
{
    /// <summary>Maps a payment answer onto the verdict for one payment.</summary>
    /// <param name="payment">The payment GoCardless named.</param>
    /// <param name="requestedId">The identifier that was asked for, for the log.</param>
    /// <param name="logger">Logger.</param>
    /// <returns>The payment's current payment verdict.</returns>
    public static GatewayPaymentStatus Map(GoCardlessPayment payment, string requestedId, ILogger logger)
    {
        // A status word that is not recognised falls back to Unknown, which reads as pending
        // below. A new word is therefore asked again rather than failing the charge.
        var status = GoCardlessStatusWords.Parse(payment.Status, GoCardlessPaymentStatus.Unknown);

        // This check runs before the status is looked at, so a settled-looking status on another
        // payment never yields money.
        if (!payment.IsFor(requestedId))
        {
            // An answer that names another payment cannot be read as money on
            // this one.
            logger.LogWarning(
                "GoCardless payment {PaymentId} was asked for but the answer is for another payment, so it is reported as pending",
                requestedId);

            // A pending verdict carries only the raw status word: no transaction id, amount or
            // currency.
            return new GatewayPaymentStatus(GatewayPaymentState.Pending, null, payment.Status, null, null, null);
        }

        switch (status)
        {
            case GoCardlessPaymentStatus.Confirmed:
            case GoCardlessPaymentStatus.PaidOut:
                // These are the only two statuses that can carry money.
                return MapSettled(payment, requestedId, status, logger);

            case GoCardlessPaymentStatus.Failed:
            case GoCardlessPaymentStatus.ChargedBack:
                // Returned, never thrown, so the host panel compares that
                // payment with the money still recorded against it.
                logger.LogWarning(
                    "GoCardless payment {PaymentId} is now {Status}, so it is reported as reversed",
                    requestedId,
                    status);

                return new GatewayPaymentStatus(GatewayPaymentState.Reversed, null, payment.Status, null, null, null);

            // Cancelled and denied approval are final, but nothing was collected, so they are not
            // reversals.
            case GoCardlessPaymentStatus.Cancelled:
            case GoCardlessPaymentStatus.CustomerApprovalDenied:
                return new GatewayPaymentStatus(GatewayPaymentState.Cancelled, null, payment.Status, null, null, null);

            case GoCardlessPaymentStatus.Unknown:
            case GoCardlessPaymentStatus.Submitted:
            case GoCardlessPaymentStatus.PendingSubmission:
            case GoCardlessPaymentStatus.PendingCustomerApproval:
                return new GatewayPaymentStatus(GatewayPaymentState.Pending, null, payment.Status, null, null, null);

            // A status value added to the enum without a case here throws rather than quietly
            // reading as pending.
            default:
                throw new ArgumentOutOfRangeException(nameof(payment), "Unknown payment status.");
        }
    }

    /// <summary>Records the money on a confirmed payment, or asks again.</summary>
    /// <param name="payment">The confirmed payment.</param>
    /// <param name="requestedId">The identifier that was asked for.</param>
    /// <param name="status">The status the answer carried.</param>
    /// <param name="logger">Logger.</param>
    /// <returns>Successful when the amount and currency check out, pending otherwise.</returns>
    private static GatewayPaymentStatus MapSettled(
        GoCardlessPayment payment,
        string requestedId,
        GoCardlessPaymentStatus status,
        ILogger logger)
    {
        // If either reader gives null, the payment stays pending and nothing is recorded.
        var currency = GoCardlessCurrencies.FromAlpha(payment.CurrencyCode);
        var amount = GoCardlessAmounts.ReadPositive(payment.Amount);

        // A figure without a known currency or a positive amount is not
        // written down. Pending, so the answer is asked again.
        if (currency is null || amount is null)
        {
            logger.LogWarning(
                "GoCardless payment {PaymentId} reads {Status} but its currency or amount does not check out, so it is reported as pending",
                requestedId,
                status);

            return new GatewayPaymentStatus(GatewayPaymentState.Pending, null, payment.Status, null, null, null);
        }

        // Success reports the payment's own id and amount, and the currency's numeric code rather
        // than its letters.
        return new GatewayPaymentStatus(GatewayPaymentState.Succeeded, payment.Id, payment.Status, amount, currency.Numeric, null);
    }
}
