using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.StoredCredentials;
using Renrelia.Hostpanel.Plugins.GoCardless.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.GoCardless.Domain;
using Renrelia.Hostpanel.Plugins.GoCardless.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Application;

/// <summary>
/// Manages direct-debit mandates through the host panel's stored-method
/// interface.
///
/// <para>
/// A direct-debit mandate is the payment account a customer signs up and then
/// has charged against, which is what the host panel stores and offers back
/// at checkout. A bank or building society
/// mandate is created through a hosted flow, the customer is sent to hosted
/// setup, which asks for their approval and, once that succeeds, brings them
/// back.
/// </para>
///
/// <para>
/// A request and its answer share the signature's input and output types,
/// so the output is read back to what the caller asked for rather than
/// trusted on the tag alone. An answer about the wrong owner is an error,
/// never a mandate the host panel would then charge under a customer's name
/// that belongs to someone else.
/// </para>
///
/// <para>
/// A mandate the customer did not finish approving is reported as nothing
/// saved, not as an error, since approving is the one step the customer gets
/// to refuse.
/// </para>
/// </summary>
internal sealed class GoCardlessStoredMethods
{
    private readonly IGoCardlessApi _api;

    /// <summary>Initialises the stored-method operations.</summary>
    /// <param name="api">GoCardless API access.</param>
    public GoCardlessStoredMethods(IGoCardlessApi api)
    {
        _api = api;
    }

    /// <summary>The answer for a hosted flow that produced nothing usable.</summary>
    public static SavedMethodResult NothingSaved { get; } = new(Saved: false, Method: null);

    /// <summary>
    /// Creates the GoCardless customer the host panel's customer maps to.
    /// </summary>
    /// <param name="context">The customer to create a GoCardless customer for.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The new customer's reference.</returns>
    public async Task<CredentialCustomerResult> EnsureCustomerAsync(
        CredentialCustomerContext context,
        CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(context);

        // The key is derived from the client reference alone, so repeating this for the same host
        // customer sends the same key.
        var idempotencyKey = GoCardlessRequestIds.ForCustomer(context.ClientReference);

        var customer = await _api.CreateCustomerAsync(
            context.ClientReference,
            context.Email,
            idempotencyKey,
            ct).ConfigureAwait(false);

        return new CredentialCustomerResult(customer);
    }

    /// <summary>
    /// Reads back a completed billing request's outcome.
    /// </summary>
    /// <param name="sessionId">Billing request identifier the customer came back through.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The mandate the customer signed up, or nothing when they did not finish.</returns>
    public async Task<SavedMethodResult> CompleteAsync(string sessionId, CancellationToken ct)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(sessionId);

        var request = await _api.GetBillingRequestAsync(sessionId, ct).ConfigureAwait(false);

        // The identity check comes before the status is read, so a fulfilled request under another
        // id never leads to a save.
        if (!request.IsFor(sessionId))
        {
            throw new InvalidOperationException(
                "GoCardless: the answer is not for the billing request that was asked for.");
        }

        // A status word that is not recognised becomes Unknown, which is not Fulfilled, so it
        // reads as nothing saved.
        var status = GoCardlessStatusWords.Parse(
            request.Status,
            GoCardlessBillingRequestStatus.Unknown);

        // A request abandoned by the customer, or one signed up on another
        // hosted flow, never gets a mandate fulfilled onto it, and at that
        // point there is nothing to save.
        if (status != GoCardlessBillingRequestStatus.Fulfilled || string.IsNullOrEmpty(request.MandateId))
        {
            return NothingSaved;
        }

        // The mandate id is known not to be empty here, having passed the check above.
        var method = await ReadMethodAsync(request.MandateId!, ct).ConfigureAwait(false);
        // A mandate that cannot be charged or has no customer reads as nothing saved, not as an
        // error.
        return method is null ? NothingSaved : new SavedMethodResult(Saved: true, method);
    }

    /// <summary>
    /// Throws when the answer names another mandate. Returns null for one that cannot be charged or
    /// has no customer. The customer's default is not read here, so the method is never marked
    /// default.
    /// </summary>
    public async Task<SavedMethod?> ReadMethodAsync(string mandateId, CancellationToken ct)
    {
        var mandate = await _api.GetMandateAsync(mandateId, ct).ConfigureAwait(false);

        if (!mandate.IsFor(mandateId))
        {
            throw new InvalidOperationException(
                "GoCardless: the answer is not for the mandate that was asked for.");
        }

        if (!mandate.IsUsable || string.IsNullOrEmpty(mandate.CustomerId))
        {
            return null;
        }

        // The bank accounts are listed under the mandate's own customer, to find the bank details
        // behind the mandate.
        var accounts = await _api.ListBankAccountsAsync(mandate.CustomerId!, ct).ConfigureAwait(false);

        return ToMethod(mandateId, mandate, accounts, isDefault: false);
    }

    /// <summary>
    /// Lists the payment accounts a customer has signed up.
    ///
    /// <para>
    /// Only the one the customer can still be charged through is listed: a
    /// mandate that tells of a new mandate having taken its place, or that
    /// was not started and never started, is left out rather than offered
    /// at a customer and rejected later.
    /// </para>
    /// </summary>
    /// <param name="customerRef">GoCardless customer identifier.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The customer's usable payment accounts.</returns>
    /// <exception cref="ArgumentException"><paramref name="customerRef"/> is blank.</exception>
    public async Task<IReadOnlyList<SavedMethod>> ListAsync(string customerRef, CancellationToken ct)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(customerRef);

        var found = await _api.ListMandatesAsync(customerRef, ct).ConfigureAwait(false);

        var usable = new List<(string Id, GoCardlessMandate Mandate)>();
        foreach (var mandate in found)
        {
            var id = mandate.Id;
            // A mandate without an id could not be referred to again, so it is left out. A mandate
            // naming another customer is silently dropped here, whereas ReadOwnedMandateAsync
            // throws for one.
            if (id is not null && !string.IsNullOrEmpty(id) && mandate.IsUsable && mandate.BelongsTo(customerRef))
            {
                usable.Add((id, mandate));
            }
        }

        // With nothing usable, the account and customer calls are skipped.
        if (usable.Count == 0)
        {
            return Array.Empty<SavedMethod>();
        }

        var accounts = await _api.ListBankAccountsAsync(customerRef, ct).ConfigureAwait(false);

        // The customer is read only to learn which mandate is its default.
        var customer = await _api.GetCustomerAsync(customerRef, ct).ConfigureAwait(false);

        // When the customer's default is not among the usable mandates, whether cancelled or never
        // set, the first usable one in listing order is marked instead. For example, usable A and
        // B with default C marks A. A non-empty list therefore always has a default.
        var chosen = usable.Any(m => m.Id == customer.DefaultMandateId)
            ? customer.DefaultMandateId
            : usable[0].Id;

        return usable.Select(m => ToMethod(m.Id, m.Mandate, accounts, isDefault: m.Id == chosen)).ToList();
    }

    /// <summary>
    /// Makes one of the customer's mandates the one charged when none is
    /// picked.
    ///
    /// <para>
    /// The mandate is read first and must be one the customer can still be
    /// charged through. Making a cancelled or nonexistent one the default
    /// would not fail here: the failure would surface at the next checkout,
    /// long after the request that caused it.
    /// </para>
    /// </summary>
    /// <param name="customerRef">GoCardless customer identifier.</param>
    /// <param name="methodRef">Mandate identifier to make the default.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <exception cref="ArgumentException">Either identifier is blank.</exception>
    /// <exception cref="InvalidOperationException">The mandate is not one the customer can be charged through.</exception>
    public async Task SetDefaultAsync(string customerRef, string methodRef, CancellationToken ct)
    {
        // Identity and ownership are checked, and throw, before usability, so another customer's
        // mandate is never reported as merely unusable.
        var mandate = await ReadOwnedMandateAsync(customerRef, methodRef, ct).ConfigureAwait(false);

        if (!mandate.IsUsable)
        {
            throw new InvalidOperationException(
                "GoCardless: the mandate cannot be charged, so it is not made the default.");
        }

        // Reached only for a mandate that is the one asked for, belongs to this customer and can
        // still be charged.
        await _api.SetDefaultMandateAsync(customerRef, methodRef, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Cancels one of the customer's mandates.
    ///
    /// <para>
    /// A mandate that can no longer be charged has nothing left to take back,
    /// so removing one does nothing. A payment already taken against it is
    /// untouched either way.
    /// </para>
    /// </summary>
    /// <param name="customerRef">GoCardless customer identifier.</param>
    /// <param name="methodRef">Mandate identifier to cancel.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <exception cref="ArgumentException">Either identifier is blank.</exception>
    public async Task RemoveAsync(string customerRef, string methodRef, CancellationToken ct)
    {
        var mandate = await ReadOwnedMandateAsync(customerRef, methodRef, ct).ConfigureAwait(false);

        // An unusable mandate returns without calling cancel, so this case never throws.
        if (!mandate.IsUsable)
        {
            return;
        }

        var cancelled = await _api.CancelMandateAsync(methodRef, ct).ConfigureAwait(false);

        // A refusal means the request was not accepted, so it would be
        // untrue to report the mandate as removed.
        if (!cancelled)
        {
            throw new InvalidOperationException(
                "GoCardless: the mandate could not be cancelled.");
        }
    }

    /// <summary>
    /// Reads one of the customer's mandates and refuses one that is not
    /// theirs.
    /// </summary>
    /// <param name="customerRef">GoCardless customer identifier.</param>
    /// <param name="methodRef">Mandate identifier to read.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The mandate, provably the customer's.</returns>
    /// <exception cref="ArgumentException">Either identifier is blank.</exception>
    /// <exception cref="InvalidOperationException">The mandate is not the customer's, or is not the one asked for.</exception>
    private async Task<GoCardlessMandate> ReadOwnedMandateAsync(
        string customerRef,
        string methodRef,
        CancellationToken ct)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(customerRef);
        ArgumentException.ThrowIfNullOrWhiteSpace(methodRef);

        var mandate = await _api.GetMandateAsync(methodRef, ct).ConfigureAwait(false);

        if (!mandate.IsFor(methodRef))
        {
            throw new InvalidOperationException(
                "GoCardless: the answer is not for the mandate that was asked for.");
        }

        // Ownership is checked after identity, so an answer about another mandate is reported as
        // that rather than as a foreign owner.
        if (!mandate.BelongsTo(customerRef))
        {
            throw new InvalidOperationException(
                "GoCardless: the mandate does not belong to the customer.");
        }

        return mandate;
    }

    /// <summary>Packages one of the customer's mandates as the host panel sees payment account.</summary>
    /// <param name="id">The mandate's identifier.</param>
    /// <param name="mandate">The mandate itself.</param>
    /// <param name="accounts">The customer's bank accounts.</param>
    /// <param name="isDefault">Whether this is the customer's default payment account.</param>
    /// <returns>The arrangement the host panel describes, with no card details.</returns>
    private static SavedMethod ToMethod(
        string id,
        GoCardlessMandate mandate,
        IReadOnlyList<GoCardlessBankAccount> accounts,
        bool isDefault)
    {
        // The account is matched on the mandate's bank account id. The null guard stops an account
        // without an id from matching a mandate that has none. With no match, the bank name and
        // account ending stay null rather than failing.
        var account = accounts.FirstOrDefault(a => a.Id is not null && a.Id == mandate.BankAccountId);

        return new SavedMethod(
                Reference: id,
                BankName: account?.BankName,
                BankAccountNumberEnding: account?.AccountNumberEnding,
                SavedAtUnixSecondsUtc: 0,
                SavedAtUnixMillisecondsUtc: 0,
                IsDefault: isDefault)
        {
            Kind = SavedMethodKind.BankAccount,
        };
    }
}
