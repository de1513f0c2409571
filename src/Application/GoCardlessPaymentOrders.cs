using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Renrelia.Hostpanel.Plugins.GoCardless.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.GoCardless.Domain;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Application;

/// <summary>
/// Finds the order that covers a payment already created on the customer's
/// behalf.
///
/// <para>
/// A redirect charge is the one charge the host panel can retry at any
/// point: it keeps the payment id and waits for the customer to come back
/// and confirm, and the one-off charge uses the same id. Created once and
/// answered again carries no order the second time, so the retry must work
/// out which order the payment belongs to. The payment names its mandate
/// and the order carries the payment, so it is read back through those two
/// links.
/// </para>
/// </summary>
internal sealed class GoCardlessPaymentOrders
{
    /// <summary>
    /// How far a customer's orders are searched for the one that carries the
    /// payment, in pages.
    ///
    /// <para>
    /// Stops a customer with hundreds of orders from holding a retry until
    /// every one has been listed. The order is normally on the first page at
    /// most, so the cap is never the answer; a payment that reaches it is the
    /// same as one that is not found.
    /// </para>
    /// </summary>
    private const int MaxSearchPages = 10;

    private readonly IGoCardlessApi _api;

    /// <summary>Initialises the helper.</summary>
    /// <param name="api">GoCardless API access.</param>
    public GoCardlessPaymentOrders(IGoCardlessApi api)
    {
        _api = api;
    }

    /// <summary>
    /// Returns the identifier of the order that covers a payment.
    /// </summary>
    /// <param name="paymentId">Payment identifier.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The order identifier, or <see langword="null"/> when nothing found.</returns>
    public async Task<string?> FindOrderAsync(string paymentId, CancellationToken ct)
    {
        // A blank id would make the lookup ask for no payment in particular, so it is refused
        // before any call.
        ArgumentException.ThrowIfNullOrWhiteSpace(paymentId);

        var payment = await _api.GetPaymentAsync(paymentId, ct).ConfigureAwait(false);
        // The answer is checked against the id asked for before its mandate is followed. A payment
        // with no mandate leads to no customer whose orders could be searched.
        if (!payment.IsFor(paymentId) || string.IsNullOrEmpty(payment.MandateId))
        {
            return null;
        }

        // The mandate is the only link from the payment to a customer whose orders can be listed.
        var mandate = await _api.GetMandateAsync(payment.MandateId!, ct).ConfigureAwait(false);
        if (string.IsNullOrEmpty(mandate.CustomerId))
        {
            return null;
        }

        // A null page asks for the first page. After that, each answer's After cursor names the
        // next page.
        string? page = null;
        for (var i = 0; i < MaxSearchPages; i++)
        {
            var orders = await _api.ListBillingRequestsAsync(
                mandate.CustomerId!,
                page,
                ct).ConfigureAwait(false);

            // The match is on the exact payment id, compared ordinally. An order without an id of
            // its own could not be returned, so it is passed over.
            var match = orders.BillingRequests.FirstOrDefault(
                b => string.Equals(b.PaymentId, paymentId, StringComparison.Ordinal)
                     && !string.IsNullOrEmpty(b.Id));

            if (match is not null)
            {
                return match.Id;
            }

            // No cursor means the last page has been read, so the payment is proven absent.
            if (orders.After is null)
            {
                return null;
            }

            page = orders.After;
        }

        // Reaching the cap after 10 pages reads the same as not found.
        return null;
    }
}
