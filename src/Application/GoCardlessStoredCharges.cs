using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Payment;
using Hostpanel.Sdk.Plugins.StoredCredentials;
using Renrelia.Hostpanel.Plugins.GoCardless.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.GoCardless.Domain;
using Renrelia.Hostpanel.Plugins.GoCardless.Domain.Enums;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Application;

/// <summary>
/// Takes charges from a bank account the customer has already signed up.
///
/// <para>
/// A timed-off order has no customer present to approve a charge, so the
/// customer has arranged against a stored reference beforehand and the order
/// takes the amount against it on its own. That arrangement is a direct-debit
/// mandate here, and the charge is one payment against it: the customer is
/// debited at collection the way a one-off charge is, and unlike that flow no
/// billing request is created, because nobody is being asked to approve
/// anything and the arrangement was confirmed when it was signed up. A
/// confirmation the customer does not agree to gets a reversal, which is the
/// statement that they did not agree.
/// </para>
///
/// <para>
/// Re-running a tick does not debit the customer twice. The charge creates
/// its payment against the arrangement's own charge key, so a request that
/// times out and is retried on the next run asks for a payment GoCardless
/// already has, and is handed that one. A finished charge that cannot be told
/// apart from one still in flight by request alone is told apart by the
/// charge's reference.
/// </para>
/// </summary>
internal sealed class GoCardlessStoredCharges
{
    /// <summary>
    /// How far a customer's orders are searched for one that made the charge,
    /// in pages.
    ///
    /// <para>
    /// Stops a customer with hundreds of orders from holding the search for
    /// every one in turn. The order is normally on the first page at most, so
    /// the cap is never the answer; a charge that reaches it is the same as
    /// one that is not found.
    /// </para>
    /// </summary>
    private const int MaxSearchPages = 10;

    private readonly IGoCardlessApi _api;
    private readonly ILogger _logger;

    /// <summary>Initialises the charge logic.</summary>
    /// <param name="api">GoCardless API access.</param>
    /// <param name="logger">Logger.</param>
    public GoCardlessStoredCharges(IGoCardlessApi api, ILogger logger)
    {
        _api = api;
        _logger = logger;
    }

    /// <summary>
    /// Takes one charge for the host panel's engine.
    ///
    /// <para>
    /// A mandate that is not usable is reported as refused without a payment
    /// being attempted: GoCardless answers that with a rejected mandate, which
    /// reads the same way and says nothing new.
    /// </para>
    /// </summary>
    /// <param name="instruction">The charge to make.</param>
    /// <param name="currency">Currency the host panel bills the order in.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The outcome of the charge.</returns>
    public async Task<StoredChargeResult> ChargeAsync(
        StoredChargeInstruction instruction,
        GoCardlessCurrency currency,
        CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(instruction);
        // All three references are required. The key is both the charge's reference for FindAsync
        // and the source of the request id, so a blank one would leave nothing to find the charge
        // by.
        ArgumentException.ThrowIfNullOrWhiteSpace(instruction.CustomerRef);
        ArgumentException.ThrowIfNullOrWhiteSpace(instruction.MethodRef);
        ArgumentException.ThrowIfNullOrWhiteSpace(instruction.IdempotencyKey);

        // The mandate is read and checked before any payment is created, so a failed check never
        // leaves a debit behind.
        var mandate = await _api.GetMandateAsync(instruction.MethodRef, ct).ConfigureAwait(false);

        // A mandate that tells of another one, or another customer's, must
        // not become a charge on this customer's order. The host panel's own
        // mandate is the place the reference came from, so this checks the
        // answer rather than the trust.
        if (!mandate.IsFor(instruction.MethodRef))
        {
            throw new InvalidOperationException(
                "GoCardless: the answer is not for the mandate that was asked for.");
        }

        // Ownership is checked only after identity, so an answer about another mandate fails with
        // its own message.
        if (!mandate.BelongsTo(instruction.CustomerRef))
        {
            throw new InvalidOperationException(
                "GoCardless: the mandate does not belong to the customer.");
        }

        if (!mandate.IsUsable)
        {
            // Refused with no verdict, so Result packages no money.
            return Result(StoredChargeOutcome.Refused, null);
        }

        // The key goes in twice: as the payment's charge key, which FindAsync matches on, and
        // through ForCharge as the request id. A retried request therefore carries the same
        // request id as the first.
        var payment = await _api.CreateMandatePaymentAsync(
            instruction.MethodRef,
            instruction.AmountMinor,
            currency,
            instruction.InvoiceReference,
            instruction.IdempotencyKey,
            GoCardlessRequestIds.ForCharge(instruction.IdempotencyKey),
            ct).ConfigureAwait(false);

        // A null payment reads as refused, with nothing to record.
        if (payment is null)
        {
            return Result(StoredChargeOutcome.Refused, null);
        }

        // The payment's own id stands as the requested id, because this call created the payment
        // rather than asking for a known one. A payment without an id throws before it is mapped,
        // so a charge never succeeds without a transaction id.
        var status = GoCardlessPaymentStatusMapper.Map(payment, RequirePaymentId(payment), _logger);
        // Pending becomes Uncertain rather than Refused, so money still moving is not reported as
        // a decline.
        return Result(OutcomeOf(status), status);
    }

    /// <summary>
    /// Reads back a charge already made against the arrangement.
    ///
    /// <para>
    /// GoCardless' own answer keeps rolling through success, cancelled and
    /// reversed, so the charge is read from there rather than inferred. A
    /// payment that is still moving reads as pending and is asked again.
    /// </para>
    /// </summary>
    /// <param name="customerRef">GoCardless customer identifier.</param>
    /// <param name="idempotencyKey">The charge's reference.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Whether such a charge exists, and how it stands.</returns>
    public async Task<StoredChargeLookup> FindAsync(
        string customerRef,
        string idempotencyKey,
        CancellationToken ct)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(customerRef);
        ArgumentException.ThrowIfNullOrWhiteSpace(idempotencyKey);

        string? page = null;
        // This counts the pages already read, so the loop lists at most MaxSearchPages pages, 10
        // in all.
        var pagesRead = 0;

        while (pagesRead < MaxSearchPages)
        {
            var found = await _api.ListPaymentsAsync(customerRef, page, ct).ConfigureAwait(false);

            // The match is on the exact charge key, compared ordinally. If a page holds more than
            // one, the first wins.
            var match = found.Payments.FirstOrDefault(
                p => string.Equals(p.ChargeKey, idempotencyKey, StringComparison.Ordinal));

            if (match is not null)
            {
                var status = GoCardlessPaymentStatusMapper.Map(match, RequirePaymentId(match), _logger);
                var result = Result(OutcomeOf(status), status);
                // Money and transaction id come through Result, so they are set only when the
                // outcome is Succeeded.
                return new StoredChargeLookup(
                    Found: true,
                    result.Outcome,
                    result.TransactionId,
                    result.AmountMinor,
                    result.Currency,
                    ErrorMessage: null);
            }

            // Found is false only here, once the last page has been read without a match.
            if (found.After is null)
            {
                return new StoredChargeLookup(
                    Found: false,
                    Outcome: null,
                    TransactionId: null,
                    AmountMinor: null,
                    Currency: null,
                    ErrorMessage: null);
            }

            page = found.After;
            pagesRead++;
        }

        // Running out of pages is not proof the charge is absent, so it is
        // reported as a failure rather than as nothing found, which would let
        // the same charge be made again.
        throw new InvalidOperationException(
            "GoCardless: the customer has more payments than a search reads, so the charge cannot be told from none.");
    }

    /// <summary>Reads a payment answer's identifier, which must be present.</summary>
    /// <param name="payment">The payment GoCardless answered with.</param>
    /// <returns>The payment's GoCardless id.</returns>
    private static string RequirePaymentId(GoCardlessPayment payment)
    {
        // An empty id counts as missing as well as a null one.
        if (!string.IsNullOrEmpty(payment.Id))
        {
            return payment.Id;
        }

        throw new InvalidOperationException("GoCardless: a payment came back without an id.");
    }

    /// <summary>Reduces a payment verdict to the outcome a charge needs.</summary>
    /// <param name="status">The mapped verdict.</param>
    /// <returns>What the host should do about the order.</returns>
    private static StoredChargeOutcome OutcomeOf(GatewayPaymentStatus status)
    {
        // Cancelled and Reversed both become Refused, and Pending becomes Uncertain. A state added
        // later throws rather than being guessed at.
        return status.State switch
        {
            GatewayPaymentState.Succeeded => StoredChargeOutcome.Succeeded,
            GatewayPaymentState.Cancelled or GatewayPaymentState.Reversed
                => StoredChargeOutcome.Refused,
            GatewayPaymentState.Pending => StoredChargeOutcome.Uncertain,
            _ => throw new ArgumentOutOfRangeException(nameof(status), status.State, "Unknown payment state."),
        };
    }

    /// <summary>Packages an outcome, with the payment's own money when it succeeded.</summary>
    /// <param name="outcome">The outcome.</param>
    /// <param name="status">The payment verdict, if any.</param>
    /// <returns>The storage-order charge result.</returns>
    private static StoredChargeResult Result(StoredChargeOutcome outcome, GatewayPaymentStatus? status)
    {
        // A refused or uncertain outcome never carries a transaction id or amount, even when the
        // verdict holds one.
        if (outcome != StoredChargeOutcome.Succeeded || status is null)
        {
            return new StoredChargeResult(outcome, TransactionId: null, AmountMinor: null, Currency: null, Details: null);
        }

        return new StoredChargeResult(
            outcome,
            status.TransactionId,
            status.AmountMinor,
            status.Currency,
            Details: null);
    }
}
