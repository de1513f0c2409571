using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Renrelia.Hostpanel.Plugins.GoCardless.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.GoCardless.Domain;
using Renrelia.Hostpanel.Plugins.GoCardless.Domain.Enums;
using Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;
using Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Exceptions;
using Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Exceptions.Enums;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Http;
using Hostpanel.Sdk.Plugins.Payment;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure;

/// <summary>
/// The application-facing <see cref="IGoCardlessApi"/>. Every refused request — a transport
/// fault, a timeout, an answer from another host, an unreadable body, a non-success answer —
/// surfaces as a <see cref="GoCardlessApiException"/>.
/// </summary>
/// <remarks>
/// <para>
/// <b>No retry.</b> A timeout, a 5xx and a 429 surface here and nowhere else — the host leans on
/// its own retry and idempotency.
/// </para>
/// <para>
/// The access token is <b>credential-critical</b>: it travels only in the
/// <c>Authorization</c> header of a request this client built. It is never attached to a
/// <see cref="GoCardlessApiException"/> or a log line.
/// </para>
/// </remarks>
internal sealed class GoCardlessApiClient : IGoCardlessApi
{
    /// <summary>
    /// The body cap: a page larger than this is refused rather than buffered unbounded.
    /// </summary>
    public const int MaxResponseBytes = 1024 * 1024;

    private const string BearerScheme = "Bearer";
    private const string IdempotencyHeader = "Idempotency-Key";
    private const string VersionHeader = "GoCardless-Version";
    private const string ApiVersion = "2015-07-06";
    private const string EmptyActionBody = "{\"data\":{}}";
    private const string JsonMediaType = "application/json";

    // Each send, and each body read, is bounded by the same timeout.
    private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(30);

    // A timeout logs a fixed line — the failure kind and the operation, never the exception text.
    private const string TimeoutTemplate = "GoCardless {Operation} timed out";

    // A transport fault logs a fixed line — the failure kind and the broad category, never the
    // exception Message, which can carry a host, address or certificate detail.
    private const string TransportTemplate = "GoCardless {Operation} could not reach GoCardless: {Reason}";

    // A redirected answer means the body cannot be trusted. The log holds only the operation and
    // the failure kind.
    private const string UnexpectedHostTemplate = "GoCardless {Operation} was answered from a host that was not called";

    private static readonly System.Text.Json.JsonSerializerOptions JsonOptions = new();

    private readonly HttpClient _http;
    private readonly GoCardlessMode _mode;
    private readonly string _accessToken;
    private readonly ILogger _logger;

    // What every outbound request is sent and read through: the send with its timeout, the
    // final-host check and the bounded body read.
    private readonly PluginHttp _pluginHttp;

    public GoCardlessApiClient(
        HttpClient http,
        GoCardlessMode mode,
        string accessToken,
        ILogger logger,
        TimeProvider time)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(accessToken);

        _http = http;
        _mode = mode;
        _accessToken = accessToken;
        _logger = logger;
        _pluginHttp = new PluginHttp(time);
    }

    /// <summary>
    /// A repeated create with the same key reads back the billing request the vendor already holds,
    /// so a retry returns that request and not a conflict fault.
    /// </summary>
    public async Task<GoCardlessBillingRequest> CreateBillingRequestAsync(
        PaymentInstruction instruction, GoCardlessCurrency currency, bool bankDebitFallback,
        string idempotencyKey, CancellationToken ct)
    {
        string json = Json(GoCardlessCreateBillingRequestWire.From(instruction, currency, bankDebitFallback));

        try
        {
            var answer = await SendAsync(HttpMethod.Post, GoCardlessEndpoints.BillingRequests,
                GoCardlessOperations.CreateBillingRequest, json, idempotencyKey, ct);

            return Read<GoCardlessBillingRequestWire>(answer, GoCardlessMembers.BillingRequests, GoCardlessOperations.CreateBillingRequest)
                .ToDomain();
        }
        catch (GoCardlessApiException fault) when (fault.IdempotentConflictResourceId is { } prior)
        {
            // The read-back sends no idempotency key. A fault it raises leaves this method,
            // because a catch filter never sees an exception thrown inside a sibling catch.
            return await GetBillingRequestAsync(prior, ct);
        }
    }

    /// <summary>
    /// No idempotency key is sent, so each call asks the vendor for a new flow.
    /// </summary>
    public async Task<string> CreateFlowAsync(
        string billingRequestId, string returnUrl, GoCardlessPrefill prefill,
        CancellationToken ct)
    {
        string json = Json(GoCardlessCreateFlowWire.From(billingRequestId, returnUrl, prefill));

        var answer = await SendAsync(HttpMethod.Post, GoCardlessEndpoints.BillingRequestFlows,
            GoCardlessOperations.CreateFlow, json, null, ct);

        // Only the authorisation URL is kept; the rest of the flow answer is dropped.
        return Read<GoCardlessFlowWire>(answer, GoCardlessMembers.BillingRequestFlows, GoCardlessOperations.CreateFlow)
            .AuthorisationUrl;
    }

    public async Task<GoCardlessBillingRequest> GetBillingRequestAsync(
        string billingRequestId, CancellationToken ct)
    {
        string path = GoCardlessEndpoints.BillingRequest(billingRequestId);
        var answer = await SendAsync(HttpMethod.Get, path,
            GoCardlessOperations.GetBillingRequest, null, null, ct);

        return Read<GoCardlessBillingRequestWire>(answer, GoCardlessMembers.BillingRequests, GoCardlessOperations.GetBillingRequest).ToDomain();
    }

    public async Task<GoCardlessPayment> GetPaymentAsync(
        string paymentId, CancellationToken ct)
    {
        var answer = await SendAsync(HttpMethod.Get, GoCardlessEndpoints.Payment(paymentId),
            GoCardlessOperations.GetPayment, null, null, ct);

        return Read<GoCardlessPaymentWire>(answer, GoCardlessMembers.Payments, GoCardlessOperations.GetPayment).ToDomain();
    }

    public async Task<GoCardlessRefund> CreateRefundAsync(
        string paymentId, long amountMinor, long totalAmountConfirmation,
        string hostRefundId, string idempotencyKey, CancellationToken ct)
    {
        string json = Json(GoCardlessCreateRefundWire.From(
            paymentId, amountMinor, totalAmountConfirmation, hostRefundId));

        try
        {
            var answer = await SendAsync(HttpMethod.Post, GoCardlessEndpoints.Refunds,
                GoCardlessOperations.CreateRefund, json, idempotencyKey, ct);

            return Read<GoCardlessRefundWire>(answer, GoCardlessMembers.Refunds, GoCardlessOperations.CreateRefund).ToDomain();
        }
        catch (GoCardlessApiException fault) when (fault.IdempotentConflictResourceId is { } prior)
        {
            return await GetRefundAsync(prior, ct);
        }
    }

    public async Task<GoCardlessRefundPage> ListRefundsAsync(
        string paymentId, CancellationToken ct)
    {
        string path = GoCardlessEndpoints.RefundList(paymentId);
        var answer = await SendAsync(HttpMethod.Get, path,
            GoCardlessOperations.ListRefunds, null, null, ct);

        // A null member reads the answer from its root, because a list's items are not under one
        // object member.
        return Read<GoCardlessRefundListWire>(answer, null, GoCardlessOperations.ListRefunds).ToDomain();
    }

    /// <summary>
    /// Unlike CreateBillingRequestAsync, this sends no idempotency key and catches no conflict.
    /// </summary>
    public async Task<GoCardlessBillingRequest> CreateMandateRequestAsync(
        string customerId, GoCardlessCurrency currency,
        CancellationToken ct)
    {
        string json = Json(GoCardlessCreateBillingRequestWire.ForMandate(customerId, currency));
        var answer = await SendAsync(HttpMethod.Post, GoCardlessEndpoints.BillingRequests,
            GoCardlessOperations.CreateMandateRequest, json, null, ct);

        return Read<GoCardlessBillingRequestWire>(answer, GoCardlessMembers.BillingRequests, GoCardlessOperations.CreateMandateRequest)
            .ToDomain();
    }

    public async Task<string> CreateCustomerAsync(
        string clientReference, string email, string idempotencyKey,
        CancellationToken ct)
    {
        string json = Json(GoCardlessCreateCustomerWire.From(clientReference, email));

        try
        {
            var answer = await SendAsync(HttpMethod.Post, GoCardlessEndpoints.Customers,
                GoCardlessOperations.CreateCustomer, json, idempotencyKey, ct);

            var created = Read<GoCardlessCustomerWire>(answer, GoCardlessMembers.Customers, GoCardlessOperations.CreateCustomer);
            // A parsed answer that carries no id is treated as unreadable, the same failure kind
            // as a body that does not parse.
            return !string.IsNullOrEmpty(created.Id) ? created.Id
                : throw new GoCardlessApiException(
                    GoCardlessOperations.CreateCustomer, GoCardlessFailureKind.UnreadableBody,
                    reason: null, conflictingResourceId: null);
        }
        catch (GoCardlessApiException fault) when (fault.IdempotentConflictResourceId is { } prior)
        {
            // An equivalent request the vendor kept: the customer already exists, under the id
            // carried on the answer.
            return prior;
        }
    }

    public async Task<GoCardlessCustomer> GetCustomerAsync(
        string customerId, CancellationToken ct)
    {
        var answer = await SendAsync(HttpMethod.Get, GoCardlessEndpoints.Customer(customerId),
            GoCardlessOperations.GetCustomer, null, null, ct);

        return Read<GoCardlessCustomerWire>(answer, GoCardlessMembers.Customers, GoCardlessOperations.GetCustomer).ToDomain();
    }

    /// <summary>
    /// The answer body is read within the size cap and then ignored; only a fault matters here.
    /// </summary>
    public async Task SetDefaultMandateAsync(
        string customerId, string mandateId, CancellationToken ct)
    {
        string json = Json(GoCardlessCreateCustomerWire.ForDefaultMandate(mandateId));

        await SendAsync(HttpMethod.Put, GoCardlessEndpoints.Customer(customerId),
            GoCardlessOperations.UpdateCustomer, json, null, ct);
    }

    public async Task<GoCardlessMandate> GetMandateAsync(
        string mandateId, CancellationToken ct)
    {
        var answer = await SendAsync(HttpMethod.Get, GoCardlessEndpoints.Mandate(mandateId),
            GoCardlessOperations.GetMandate, null, null, ct);

        return Read<GoCardlessMandateWire>(answer, GoCardlessMembers.Mandates, GoCardlessOperations.GetMandate).ToDomain();
    }

    public async Task<IReadOnlyList<GoCardlessMandate>> ListMandatesAsync(
        string customerId, CancellationToken ct)
    {
        var answer = await SendAsync(HttpMethod.Get, GoCardlessEndpoints.MandateList(customerId),
            GoCardlessOperations.ListMandates, null, null, ct);

        return Read<GoCardlessMandateListWire>(answer, null, GoCardlessOperations.ListMandates).ToDomain();
    }

    public async Task<IReadOnlyList<GoCardlessBankAccount>> ListBankAccountsAsync(
        string customerId, CancellationToken ct)
    {
        var answer = await SendAsync(HttpMethod.Get, GoCardlessEndpoints.BankAccountList(customerId),
            GoCardlessOperations.ListBankAccounts, null, null, ct);

        return Read<GoCardlessBankAccountListWire>(answer, null, GoCardlessOperations.ListBankAccounts).ToDomain();
    }

    public Task<bool> CancelMandateAsync(string mandateId, CancellationToken ct)
        => CancelAsync(GoCardlessEndpoints.MandateCancel(mandateId), GoCardlessOperations.CancelMandate,
            ct);

    /// <summary>
    /// There are three outcomes: the new payment, the payment an earlier equivalent request made,
    /// or null for a rejected request. The conflict catch comes first, so an answer that is both a
    /// conflict and invalid reads back the prior payment.
    /// </summary>
    public async Task<GoCardlessPayment?> CreateMandatePaymentAsync(
        string mandateId, long amountMinor, GoCardlessCurrency currency, string? description,
        string chargeKey, string idempotencyKey, CancellationToken ct)
    {
        string json = Json(GoCardlessCreatePaymentWire.From(
            mandateId, amountMinor, currency, description, chargeKey));

        try
        {
            var answer = await SendAsync(HttpMethod.Post, GoCardlessEndpoints.Payments,
                GoCardlessOperations.CreateMandatePayment, json, idempotencyKey, ct);

            return Read<GoCardlessPaymentWire>(answer, GoCardlessMembers.Payments,
                GoCardlessOperations.CreateMandatePayment).ToDomain();
        }
        catch (GoCardlessApiException fault) when (fault.IdempotentConflictResourceId is { } prior)
        {
            // An equivalent request the vendor kept: the payment already exists, and its id, state
            // and reference are what its read returns.
            return await GetPaymentAsync(prior, ct);
        }
        catch (GoCardlessApiException fault) when (fault.IsInvalidRequest)
        {
            // A request the vendor rejected as invalid: the vendor answered, so no payment is
            // returned rather than a fault.
            return null;
        }
    }

    public async Task<GoCardlessPaymentPage> ListPaymentsAsync(
        string customerId, string? after, CancellationToken ct)
    {
        string path = GoCardlessEndpoints.PaymentList(customerId, after);
        var answer = await SendAsync(HttpMethod.Get, path, GoCardlessOperations.ListPayments, null, null, ct);

        return Read<GoCardlessPaymentListWire>(answer, null, GoCardlessOperations.ListPayments).ToDomain();
    }

    public async Task<GoCardlessBillingRequestPage> ListBillingRequestsAsync(
        string customerId, string? after, CancellationToken ct)
    {
        string path = GoCardlessEndpoints.BillingRequestList(customerId, after);
        var answer = await SendAsync(HttpMethod.Get, path,
            GoCardlessOperations.ListBillingRequests, null, null, ct);

        return Read<GoCardlessBillingRequestListWire>(answer, null, GoCardlessOperations.ListBillingRequests).ToDomain();
    }

    public Task<bool> CancelBillingRequestAsync(
        string billingRequestId, CancellationToken ct)
        => CancelAsync(GoCardlessEndpoints.BillingRequestCancel(billingRequestId),
            GoCardlessOperations.CancelBillingRequest, ct);

    public Task<bool> CancelPaymentAsync(string paymentId, CancellationToken ct)
        => CancelAsync(GoCardlessEndpoints.PaymentCancel(paymentId), GoCardlessOperations.CancelPayment, ct);

    /// <summary>
    /// Only a GoCardlessApiException becomes a state; any other exception leaves this method.
    /// </summary>
    public async Task<GoCardlessConnectionState> CheckConnectionAsync(CancellationToken ct)
    {
        try
        {
            await SendAsync(HttpMethod.Get, GoCardlessEndpoints.CreditorProbe,
                GoCardlessOperations.ListCreditors, null, null, ct);

            // Any success answer counts as connected; its body is not inspected.
            return GoCardlessConnectionState.Connected;
        }
        catch (GoCardlessApiException fault)
        {
            return StateOf(fault);
        }
    }

    // Reaching GoCardless and being answered is not automatically proof the credentials are
    // usable: a revoked or mis-scoped token comes back as a 401 or 403. Only a credential answer
    // is treated as such — a vendor rate limit is reported on its own, and any other refusal
    // says nothing about the token.
    private static GoCardlessConnectionState StateOf(GoCardlessApiException failure) =>
        failure.Kind == GoCardlessFailureKind.RateLimited ? GoCardlessConnectionState.RateLimited
        : failure.HttpStatus is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden
            ? GoCardlessConnectionState.Refused
            : GoCardlessConnectionState.Unavailable;

    // A cancel the vendor answered and refused reads as false; a transport fault, a 5xx, a rate
    // limit or a credential failure still surface as a fault.
    private async Task<bool> CancelAsync(string path, string operation, CancellationToken cancellationToken)
    {
        try
        {
            // Cancel actions are POSTs carrying an empty data object, and they send no idempotency
            // key.
            await SendAsync(HttpMethod.Post, path, operation, EmptyActionBody, null, cancellationToken);
            return true;
        }
        catch (GoCardlessApiException fault) when (fault.IsCancellationRefused)
        {
            return false;
        }
    }

    private static string Json<T>(T body) => System.Text.Json.JsonSerializer.Serialize(body, JsonOptions);

    /// <summary>
    /// This returns null for malformed JSON, a root that is not an object, or a named member that
    /// is missing or not an object. Only JsonException is caught.
    /// </summary>
    private static T? TryRead<T>(string text, string? member) where T : class
    {
        try
        {
            // The document is disposed on return, so each element is deserialized before that.
            using var document = System.Text.Json.JsonDocument.Parse(text);

            if (document.RootElement.ValueKind != System.Text.Json.JsonValueKind.Object)
            {
                return null;
            }

            // A read that names no member takes the whole answer; every other read descends into
            // its one member.
            if (member is null)
            {
                return System.Text.Json.JsonSerializer.Deserialize<T>(document.RootElement, JsonOptions);
            }

            if (!document.RootElement.TryGetProperty(member, out var element)
                || element.ValueKind != System.Text.Json.JsonValueKind.Object)
            {
                return null;
            }

            return System.Text.Json.JsonSerializer.Deserialize<T>(element, JsonOptions);
        }
        catch (System.Text.Json.JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// A null read becomes UnreadableBody with no reason, so no body text is carried on the fault.
    /// </summary>
    private static T Read<T>(string text, string? member, string operation) where T : class =>
        TryRead<T>(text, member) ?? throw new GoCardlessApiException(
            operation, GoCardlessFailureKind.UnreadableBody, reason: null, conflictingResourceId: null);

    // Reads back the refund an equivalent earlier create request already made.
    private async Task<GoCardlessRefund> GetRefundAsync(
        string refundId, CancellationToken cancellationToken)
    {
        var answer = await SendAsync(HttpMethod.Get, GoCardlessEndpoints.Refund(refundId),
            GoCardlessOperations.GetRefund, null, null, cancellationToken);

        return Read<GoCardlessRefundWire>(answer, GoCardlessMembers.Refunds, GoCardlessOperations.GetRefund).ToDomain();
    }

    /// <summary>Sends one request and returns the response body.</summary>
    /// <exception cref="GoCardlessApiException">
    /// Every refusal — a timeout, a transport fault, an answer from another host, a non-success
    /// code, an unreadable or oversized body. The outbound token is never attached to the
    /// exception.
    /// </exception>
    private async Task<string> SendAsync(
        HttpMethod method,
        string path,
        string operation,
        string? jsonBody,
        string? idempotencyKey,
        CancellationToken cancellationToken)
    {
        // The path is appended to the base address as a plain string, so every path must begin
        // with "/" and may carry its own query string.
        var requestAddress = new Uri(GoCardlessEndpoints.BaseAddress(_mode) + path);
        using var request = new HttpRequestMessage(method, requestAddress);

        // The media type of a GoCardless answer.
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(JsonMediaType));

        // The access token travels only here, on a request this client built.
        request.Headers.Authorization = new AuthenticationHeaderValue(BearerScheme, _accessToken);
        // The version header goes on every request, which is why the paths stay version-neutral.
        request.Headers.TryAddWithoutValidation(VersionHeader, ApiVersion);

        if (idempotencyKey is not null)
        {
            request.Headers.TryAddWithoutValidation(IdempotencyHeader, idempotencyKey);
        }

        if (jsonBody is not null)
        {
            request.Content = new StringContent(jsonBody, Encoding.UTF8, JsonMediaType);
        }

        // This stays null until an answer arrives, so a fault raised before any answer carries no
        // status.
        HttpStatusCode? status = null;

        try
        {
            var response = await _pluginHttp.SendAsync(_http, request, RequestTimeout, cancellationToken);

            using (response)
            {
                // The status is captured before the host check and the body read, so a fault
                // thrown by either still reaches Translate with the status.
                status = response.StatusCode;

                // The answer must come from the host that was called.
                PluginHttp.EnsureFinalHost(response, requestAddress);

                // The body is read up to MaxResponseBytes within the same timeout.
                var bytes = await _pluginHttp.ReadBoundedAsync(
                    response, MaxResponseBytes, RequestTimeout, cancellationToken);
                // The body is decoded as UTF-8 whatever charset the answer declares.
                var text = Encoding.UTF8.GetString(bytes);

                // Error bodies are read too, because Failure takes the error type, reason and
                // conflicting id from them.
                if (response.IsSuccessStatusCode)
                {
                    return text;
                }

                // This is a GoCardlessApiException, not a PluginHttpException, so it passes the
                // catch below unchanged.
                throw Failure(operation, response.StatusCode, text);
            }
        }
        catch (PluginHttpException fault)
        {
            throw Translate(fault, operation, status);
        }
    }

    // Maps an SDK fault onto this client's failure kinds; each logs a fixed line, never the
    // exception text.
    private GoCardlessApiException Translate(
        PluginHttpException fault, string operation, HttpStatusCode? status)
    {
        switch (fault.Fault)
        {
            // A malformed header is reported as an unreadable body and writes no log line here.
            case PluginHttpFault.MalformedHeaders:
                return new GoCardlessApiException(operation, GoCardlessFailureKind.UnreadableBody,
                    status, reason: null, conflictingResourceId: null);
            case PluginHttpFault.RedirectedAway:
                _logger.LogWarning(UnexpectedHostTemplate, operation);
                return new GoCardlessApiException(operation, GoCardlessFailureKind.RedirectedAway,
                    status, reason: null, conflictingResourceId: null);
            case PluginHttpFault.Timeout:
                _logger.LogWarning(TimeoutTemplate, operation);
                return new GoCardlessApiException(operation, GoCardlessFailureKind.Timeout,
                    httpStatus: null, reason: null, conflictingResourceId: null);
            default:
                // The reason logged is the SDK fault value, not the exception message.
                _logger.LogWarning(TransportTemplate, operation, fault.Fault);
                return new GoCardlessApiException(operation, GoCardlessFailureKind.Transport,
                    httpStatus: null, reason: null, conflictingResourceId: null);
        }
    }

    /// <summary>
    /// The 5xx arm is tested first, but 429 never falls in it. For example, 503 is a server error,
    /// 429 is rate limited, and 404, 422 or a 3xx is a vendor error.
    /// </summary>
    private static GoCardlessFailureKind KindOf(HttpStatusCode status) => status switch
    {
        >= HttpStatusCode.InternalServerError => GoCardlessFailureKind.ServerError,
        HttpStatusCode.TooManyRequests => GoCardlessFailureKind.RateLimited,
        _ => GoCardlessFailureKind.VendorError,
    };

    /// <summary>
    /// An empty or non-JSON body leaves the type, reason and id null, so the kind comes from the
    /// status alone.
    /// </summary>
    private GoCardlessApiException Failure(string operation, HttpStatusCode status, string text)
    {
        var body = TryRead<GoCardlessErrorWire>(text, member: null)?.Error;
        // Only the first listed error is used, for the reason and for the conflicting id.
        var first = body?.Errors?.FirstOrDefault();

        // Both vendor values pass through GoCardlessErrorCodes.Accept before they are logged or
        // attached.
        string? type = GoCardlessErrorCodes.Accept(body?.Type);
        string? reason = GoCardlessErrorCodes.Accept(first?.Reason);
        // The id is handed to the exception and is never logged.
        string? prior = first?.Links?.GetValueOrDefault(GoCardlessMembers.ConflictingResourceId);

        // Only the status and the two vendor-declared values are logged — never the body, the
        // message or any document URL, and never the request that was sent.
        _logger.LogWarning(
            "GoCardless {Operation} answered HTTP {Status} {ErrorType} {Reason}",
            operation, (int)status, type, reason);

        return new GoCardlessApiException(
            operation, KindOf(status), status, type, reason, prior);
    }
}
