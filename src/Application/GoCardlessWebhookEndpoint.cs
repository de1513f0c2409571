using System.Net;
using System.Text;
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Host;
using Renrelia.Hostpanel.Plugins.GoCardless.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.GoCardless.Domain;
using Renrelia.Hostpanel.Plugins.GoCardless.Domain.Enums;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Application;

/// The address GoCardless calls. The signature is checked before the body is
/// read, and a body without a signature is answered with the same reply as one
/// whose signature does not match.
///
/// Payments the events name are looked up to find the orders they belong to,
/// and the host is asked to read each of those orders once. A lookup that fails
/// is answered with a 503 so that GoCardless sends the delivery again.
internal sealed class GoCardlessWebhookEndpoint
{
    private const string TextContentType = "text/plain; charset=utf-8";
    /// <summary>
    /// Answered for a missing or mismatched signature. It is kept apart from the 400 for an
    /// unreadable body, so the two cases can be told apart.
    /// </summary>
    private const int InvalidSignatureStatus = 498;
    private const int UnavailableStatus = (int)HttpStatusCode.ServiceUnavailable; // 503
    private const int BadRequestStatus = (int)HttpStatusCode.BadRequest;          // 400
    private const int AcceptedStatus = (int)HttpStatusCode.OK;                    // 200
    private readonly IGoCardlessWebhookReader _reader;
    private readonly string _secret;
    private readonly ILogger _logger;
    private readonly Func<IGoCardlessApi> _apiFactory;

    public GoCardlessWebhookEndpoint(IGoCardlessWebhookReader reader, string secret, ILogger logger,
        Func<IGoCardlessApi> apiFactory)
    {
        _reader = reader;
        _secret = secret;
        _logger = logger;
        _apiFactory = apiFactory;
    }

    public async Task<PluginReply> HandleAsync(PluginCall call, CancellationToken ct)
    {
        // Checked before the signature, because without a secret no signature can be checked.
        // GoCardless sends a 503 delivery again, so it can succeed once a secret is set.
        if (string.IsNullOrEmpty(_secret))
        {
            _logger.LogWarning("A GoCardless webhook arrived but no webhook secret is set for the configured mode");

            // No webhook secret → webhooks unavailable.
            return Answer(UnavailableStatus, "The webhook secret is not set.");
        }

        // The raw bytes are checked before any parsing. A missing header gives a null signature,
        // which gets the same 498 as a wrong one.
        if (!GoCardlessWebhookSignature.Matches(call.Body.Span, SignatureOf(call), _secret))
        {
            _logger.LogWarning("A GoCardless webhook arrived with a signature that does not match, so it was refused");

            // Invalid signature → rejected.
            return Answer(InvalidSignatureStatus, "The signature does not match.");
        }

        var events = _reader.Read(call.Body.Span);
        if (events is null)
        {
            // A body that is not a webhook delivery → not a webhook at all.
            return Answer(BadRequestStatus, "The body is not a webhook delivery.");
        }

        var orders = events.Select(e => e.OrderToRead).OfType<string>().ToList();
        // Distinct so that a payment named by several events is looked up only once.
        var payments = events.Select(e => e.PaymentToCheck).OfType<string>().Distinct(StringComparer.Ordinal).ToList();

        // Payments the events name are looked up to find the orders they belong
        // to, but only when the host can be asked to read an order.
        if (payments.Count > 0 && call.Host is IPluginHostPaymentApi)
        {
            // A cancellation caused by ct propagates. Any other failure, including a cancellation
            // not caused by ct, returns a 503 before any read, even for orders the events named
            // directly.
            try
            {
                orders.AddRange(await FindOrdersAsync(payments, ct));
            }
            catch (Exception exception) when (exception is not OperationCanceledException || !ct.IsCancellationRequested)
            {
                // GoCardless sends the delivery again after a 503, and the
                // lookup is tried again then.
                _logger.LogWarning(exception, "The order of a reversed GoCardless payment could not be looked up; GoCardless retries");
                return Answer(UnavailableStatus, "The payment could not be looked up yet.");
            }
        }

        // Two events about one order are one read.
        orders = orders.Distinct(StringComparer.Ordinal).ToList();
        // An empty list asks the host for nothing, but is still answered 200.
        if (orders.Count > 0)
        {
            await RequestReadsAsync(call.Host, orders, ct);
        }

        return Answer(AcceptedStatus, "Accepted.");
    }

    /// The orders a batch of payments belongs to, in the order the payments were
    /// named. A payment that belongs to no billing request is logged and dropped.
    private async Task<IReadOnlyList<string>> FindOrdersAsync(IReadOnlyList<string> payments, CancellationToken ct)
    {
        // One API client serves the whole batch of lookups.
        var finder = new GoCardlessPaymentOrders(_apiFactory());
        var found = new List<string>();
        foreach (var paymentId in payments)
        {
            // Lookups run one after another. The first one that throws ends the batch and nothing
            // found so far is kept.
            var order = await finder.FindOrderAsync(paymentId, ct);
            if (order is null)
            {
                _logger.LogInformation("A failed or charged back GoCardless payment belongs to no billing request; nothing to read");
            }
            else
            {
                found.Add(order);
            }
        }
        return found;
    }

    private async Task RequestReadsAsync(IPluginHostApi host, IReadOnlyList<string> orders, CancellationToken ct)
    {
        // Orders named directly by events reach here even when the host lacks the payment API.
        // They are logged and dropped, and the delivery is still answered 200.
        if (host is not IPluginHostPaymentApi paymentHost)
        {
            _logger.LogWarning("The host cannot be asked to read an order, so {Count} order read(s) were skipped", orders.Count);
            return;
        }

        foreach (var orderId in orders)
        {
            // A failure here propagates out of HandleAsync, so later orders in the list are not
            // requested.
            await paymentHost.RequestOrderReadAsync(orderId, ct);
        }
    }

    private static string? SignatureOf(PluginCall call)
    {
        // The header name is matched case-insensitively and only its first value is used. An
        // absent header gives null.
        var header = call.Headers.FirstOrDefault(h => string.Equals(h.Key, GoCardlessWebhookSignature.HeaderName, StringComparison.OrdinalIgnoreCase));
        return header.Value?.FirstOrDefault();
    }

    /// <summary>
    /// Every reply is a short UTF-8 plain-text sentence.
    /// </summary>
    private static PluginReply Answer(int status, string sentence)
        => PluginReply.Raw(status, Encoding.UTF8.GetBytes(sentence), TextContentType);
}
