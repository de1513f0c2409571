using Hostpanel.Sdk.Base;
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Lifecycle;
using Hostpanel.Sdk.Plugins.Payment;
using Hostpanel.Sdk.Plugins.StoredCredentials;
using Renrelia.Hostpanel.Plugins.GoCardless.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.GoCardless.Domain;
using Renrelia.Hostpanel.Plugins.GoCardless.Domain.Enums;
using Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure;
using Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Configuration;
using Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Exceptions;
using Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Exceptions.Enums;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Application;

/// <summary>GoCardless gateway for the host panel: pay by bank debit. The buyer is sent to GoCardless's
/// hosted page for a billing request — a one-off debit that settles into a payment, or a mandate the
/// host can charge again later. The plugin also cancels open charges, refunds, reports status, takes
/// webhook deliveries and tests its connection.</summary>
public sealed class GoCardlessPaymentGateway : PaymentGatewayBase, IPaymentPlugin, IStoredCredentialPlugin,
    IPaymentCancelPlugin, IPluginStatus, IPluginEndpoints
{
    public const string PluginId = "gocardless";

    private const string DefaultCurrency = "EUR";
    private const string SandboxModeName = "sandbox";
    private const string LiveModeName = "live";
    private const string NotFoundRawStatus = "not_found";

    private readonly HttpClient _http;
    private readonly TimeProvider _time;

    public GoCardlessPaymentGateway(IConfiguration configuration, ILogger<GoCardlessPaymentGateway> logger, IHttpClientFactory httpClientFactory)
        : this(configuration, logger, httpClientFactory, TimeProvider.System) { }

    /// <summary>
    /// The clock goes to every API client built here. The public constructor uses the system clock.
    /// </summary>
    internal GoCardlessPaymentGateway(IConfiguration configuration, ILogger<GoCardlessPaymentGateway> logger, IHttpClientFactory httpClientFactory, TimeProvider time)
        : base(PluginId, configuration, logger)
    {
        ArgumentNullException.ThrowIfNull(httpClientFactory);
        ArgumentNullException.ThrowIfNull(time);
        // One named HttpClient serves both modes, and each GoCardlessApiClient built on it carries
        // its own token.
        _http = httpClientFactory.CreateClient(PluginId);
        _time = time;
    }

    /// <summary>
    /// The numeric form is what ChargeAsync compares against. A configured currency
    /// GoCardlessCurrencies does not know makes this getter throw.
    /// </summary>
    public string CurrencyCode => ConfiguredCurrency().Numeric;

    public async Task<PaymentSession> CreatePaymentAsync(PaymentInstruction instruction, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(instruction);
        RequireHttpsReturnUrl(instruction.ReturnUrl, nameof(instruction));
        // All settings are read before the first API call, so a bad currency, fallback flag or
        // mode throws before anything reaches GoCardless.
        var currency = ConfiguredCurrency();
        var bankDebitFallback = ConfiguredBankDebitFallback();
        var mode = ConfiguredMode();
        var client = CreateClient(mode);
        // The billing request's Idempotency-Key is derived from the order and what it asks for, so a
        // retry of the same payment opens no second billing request (GoCardlessRequestIds).
        var billingRequestKey = GoCardlessRequestIds.ForBillingRequest(
            instruction.OrderNumber,
            instruction.AmountMinor,
            currency.Alpha,
            instruction.ReturnUrl,
            bankDebitFallback,
            instruction.SavePaymentMethod ? instruction.CustomerRef : null);
        var billingRequest = await client.CreateBillingRequestAsync(instruction, currency, bankDebitFallback, billingRequestKey, ct);
        // An answer without an id cannot be opened on the hosted page, so it counts as unreadable.
        if (string.IsNullOrEmpty(billingRequest.Id))
            throw new GoCardlessApiException(GoCardlessOperations.CreateBillingRequest, GoCardlessFailureKind.UnreadableBody);
        // Pre-fill what the buyer already supplied so they are not asked again.
        var prefill = GoCardlessPrefill.From(instruction.PayerEmail, instruction.Language,
            instruction.PayerName, instruction.PayerPhone, instruction.BillingCountry);
        var redirectUrl = await OpenHostedPageAsync(client, mode, billingRequest.Id, instruction.ReturnUrl, prefill, ct);
        return new PaymentSession(billingRequest.Id, redirectUrl);
    }

    // ------------------------------------------------------------------
    // IStoredCredentialPlugin — a stored method is a GoCardless mandate
    // under a GoCardless customer, and charging one is a payment against
    // that mandate.
    // ------------------------------------------------------------------

    /// <inheritdoc />
    public async Task<CredentialCustomerResult> EnsureCustomerAsync(CredentialCustomerContext context, CancellationToken ct)
        => await new GoCardlessStoredMethods(CreateClient()).EnsureCustomerAsync(context, ct);

    /// <inheritdoc />
    /// <remarks>
    /// Opens a billing request that asks for a mandate alone for the customer, and sends the buyer to
    /// the hosted page to set it up.
    /// </remarks>
    public async Task<SaveMethodSession> BeginSaveMethodAsync(SaveMethodContext context, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(context);
        // The mandate is asked for under this customer, so a customer reference is required.
        ArgumentException.ThrowIfNullOrWhiteSpace(context.CustomerRef);
        RequireHttpsReturnUrl(context.ReturnUrl, nameof(context));
        var currency = ConfiguredCurrency();
        var mode = ConfiguredMode();
        var client = CreateClient(mode);
        var billingRequest = await client.CreateMandateRequestAsync(context.CustomerRef, currency, ct);
        if (string.IsNullOrEmpty(billingRequest.Id))
            throw new GoCardlessApiException(GoCardlessOperations.CreateMandateRequest, GoCardlessFailureKind.UnreadableBody);
        var redirectUrl = await OpenHostedPageAsync(client, mode, billingRequest.Id, context.ReturnUrl, GoCardlessPrefill.None, ct);
        return new SaveMethodSession(billingRequest.Id, SaveMethodMode.Redirect, null, redirectUrl);
    }

    /// <inheritdoc />
    public async Task<SavedMethodResult> CompleteSaveMethodAsync(string sessionId, CancellationToken ct)
    {
        try
        {
            return await new GoCardlessStoredMethods(CreateClient()).CompleteAsync(sessionId, ct);
        }
        catch (GoCardlessApiException e) when (e.IsResourceNotFound)
        {
            // A billing request GoCardless does not know saved nothing.
            return GoCardlessStoredMethods.NothingSaved;
        }
    }

    /// <inheritdoc />
    public async Task<StoredChargeResult> ChargeAsync(StoredChargeInstruction instruction, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(instruction);
        var currency = ConfiguredCurrency();
        // Matched ordinally against the numeric code that CurrencyCode reports, so a charge in any
        // other currency is refused before GoCardless is called.
        if (!string.Equals(instruction.Currency, currency.Numeric, StringComparison.Ordinal))
            throw new ArgumentException("The charge is not in the currency this plugin is set to charge in.", nameof(instruction));
        return await new GoCardlessStoredCharges(CreateClient(), Logger).ChargeAsync(instruction, currency, ct);
    }

    /// <inheritdoc />
    public async Task<StoredChargeLookup> FindChargeAsync(string customerRef, string? idempotencyKey, CancellationToken ct)
        => await new GoCardlessStoredCharges(CreateClient(), Logger).FindAsync(customerRef, idempotencyKey, ct);

    /// <inheritdoc />
    public async Task<IReadOnlyList<SavedMethod>> ListMethodsAsync(string customerRef, CancellationToken ct)
        => await new GoCardlessStoredMethods(CreateClient()).ListAsync(customerRef, ct);

    /// <inheritdoc />
    public async Task SetDefaultMethodAsync(string customerRef, string methodRef, CancellationToken ct)
        => await new GoCardlessStoredMethods(CreateClient()).SetDefaultAsync(customerRef, methodRef, ct);

    /// <inheritdoc />
    public async Task RemoveMethodAsync(string customerRef, string methodRef, CancellationToken ct)
        => await new GoCardlessStoredMethods(CreateClient()).RemoveAsync(customerRef, methodRef, ct);

    // ------------------------------------------------------------------
    // IPaymentCancelPlugin — closes an invoice's open GoCardless charge;
    // GoCardlessCancellation decides what can still be cancelled.
    // ------------------------------------------------------------------

    /// <inheritdoc />
    public async Task<PaymentCancelResult> CancelPaymentAsync(string gatewayOrderId, CancellationToken ct)
        => await new GoCardlessCancellation(CreateClient()).CancelAsync(gatewayOrderId, ct);

    // ------------------------------------------------------------------
    // IPluginEndpoints — public callbacks, no admin session: GoCardless
    // webhook deliveries, checked against the configured mode's webhook
    // secret.
    // ------------------------------------------------------------------

    /// <inheritdoc />
    public async Task<PluginReply> HandleAsync(PluginCall call, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(call);
        // Uses the secret of the mode selected at the time of the call. A missing setting stays
        // null, and a whitespace one trims to empty.
        var secret = GetConfig(WebhookSecretSetting(ConfiguredMode()))?.Trim();
        // CreateClient is handed over uncalled, as a method group, so building a client and
        // checking its settings is left to the endpoint.
        return await new GoCardlessWebhookEndpoint(new GoCardlessWebhookReader(), secret, Logger, CreateClient)
            .HandleAsync(call, ct);
    }

    // ------------------------------------------------------------------
    // IPluginStatus — connection self-test for the instance's admin with
    // the configured access token; the webhook secret is not checked.
    // ------------------------------------------------------------------

    /// <inheritdoc />
    public async Task<PluginStatusReport> GetStatusAsync(CancellationToken ct)
    {
        IGoCardlessApi client;
        try
        {
            // Any InvalidOperationException from building the client lands here: a missing token,
            // a token without the mode's prefix, or a 'mode' setting that is neither value.
            client = CreateClient();
        }
        catch (InvalidOperationException)
        {
            // Not a check failure: no usable access token for the configured mode means there is
            // nothing to check yet.
            return GoCardlessConnectionReports.NotConfigured;
        }

        return GoCardlessConnectionReports.From(await client.CheckConnectionAsync(ct));
    }

    // ------------------------------------------------------------------
    // IPaymentPlugin — status: everything keys on the billing request, the
    // one identifier the host kept. A billing request GoCardless does not
    // know is looked for in the other mode before it is reported failed.
    // ------------------------------------------------------------------

    public async Task<GatewayPaymentStatus> GetStatusAsync(string gatewayOrderId, CancellationToken ct)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(gatewayOrderId);
        var client = CreateClient();
        GoCardlessBillingRequest billingRequest;
        try
        {
            billingRequest = await client.GetBillingRequestAsync(gatewayOrderId, ct);
        }
        catch (GoCardlessApiException e) when (e.IsResourceNotFound)
        {
            // Throws when the id is found in the other mode. Only when it is absent there, or that
            // mode has no usable token, is it reported Failed with raw status "not_found".
            await ThrowWhenInTheOtherModeAsync(gatewayOrderId, ct);
            return new GatewayPaymentStatus(
                GatewayPaymentState.Failed, null, NotFoundRawStatus, null, null, null);
        }

        return await MapBillingRequestAsync(client, billingRequest, gatewayOrderId, ct);
    }

    /// <summary>
    /// Maps a billing request to the host's payment status. A fulfilled one is read through its
    /// payment, and a paid one that names a mandate also carries the method saved on that mandate.
    /// </summary>
    private async Task<GatewayPaymentStatus> MapBillingRequestAsync(IGoCardlessApi client, GoCardlessBillingRequest billingRequest, string requestedId, CancellationToken ct)
    {
        if (!billingRequest.IsFor(requestedId))
        {
            // What came back is for a different request than the one asked for, so nothing is
            // concluded from it and the request is asked about again later.
            Logger.LogWarning(
                "GoCardless billing request {BillingRequestId} was asked for but the answer is for another one, so it is reported as pending",
                requestedId);
            // The raw status of the mismatched answer is passed on, but the state stays pending.
            return new GatewayPaymentStatus(
                GatewayPaymentState.Pending, null, billingRequest.Status, null, null, null);
        }

        // A status word that does not parse comes back as Unknown and is reported pending rather
        // than failed.
        switch (GoCardlessStatusWords.Parse(billingRequest.Status, GoCardlessBillingRequestStatus.Unknown))
        {
            case GoCardlessBillingRequestStatus.Cancelled:
                return new GatewayPaymentStatus(
                    GatewayPaymentState.Failed, null, billingRequest.Status, null, null, null);

            // Not yet fulfilled: keep the gateway reference here and answer again.
            case GoCardlessBillingRequestStatus.Unknown:
            case GoCardlessBillingRequestStatus.Pending:
            case GoCardlessBillingRequestStatus.ReadyToFulfil:
            case GoCardlessBillingRequestStatus.Fulfilling:
                return new GatewayPaymentStatus(
                    GatewayPaymentState.Pending, null, billingRequest.Status, null, null, null);

            case GoCardlessBillingRequestStatus.Fulfilled:
                // A fulfilled request without a payment has nothing left to settle, so it is not
                // left pending.
                if (string.IsNullOrEmpty(billingRequest.PaymentId))
                {
                    Logger.LogWarning(
                        "GoCardless billing request {BillingRequestId} is fulfilled but names no payment, so it is reported as declined",
                        requestedId);
                    return new GatewayPaymentStatus(
                        GatewayPaymentState.Failed, null, billingRequest.Status, null, null, null);
                }

                var payment = await client.GetPaymentAsync(billingRequest.PaymentId, ct);
                var mapped = GoCardlessPaymentStatusMapper.Map(payment, billingRequest.PaymentId, Logger);
                // Only a paid payment whose billing request names a mandate gets a saved method
                // attached. Any other result passes through unchanged.
                if (mapped.State != GatewayPaymentState.Succeeded || string.IsNullOrEmpty(billingRequest.MandateId))
                    return mapped;
                // A failed mandate read leaves SavedMethod null and keeps the paid state.
                return mapped with
                {
                    SavedMethod = await ReadSavedMethodAsync(client, billingRequest.MandateId, ct),
                };

            default:
                throw new ArgumentOutOfRangeException(nameof(billingRequest), "Unknown billing request status.");
        }
    }

    // The method GoCardless has on the mandate the payment was taken under — what the host stores to
    // charge that buyer again without them there. None when it cannot be read.
    private async Task<SavedMethod?> ReadSavedMethodAsync(IGoCardlessApi client, string mandateId, CancellationToken ct)
    {
        try
        {
            // Only GoCardlessApiException is absorbed here. Cancellation and other exceptions
            // still escape.
            return await new GoCardlessStoredMethods(client).ReadMethodAsync(mandateId, ct);
        }
        catch (GoCardlessApiException e)
        {
            // The payment stands; only the method goes unreported.
            Logger.LogWarning(
                "GoCardless mandate {MandateId} was saved with a payment but could not be read ({Kind}), so no method is reported",
                mandateId, e.Kind);
            return null;
        }
    }

    // ------------------------------------------------------------------
    // IPaymentPlugin — refund: the payment's own amount_refunded is read
    // first. When GoCardless already holds at least what the host has
    // refunded plus this refund, the earlier refund under the host's
    // refund id is returned instead of refunding again; otherwise a new
    // refund is created under a key derived from the host's refund id.
    // ------------------------------------------------------------------

    public async Task<string> RefundAsync(RefundInstruction instruction, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(instruction);
        ArgumentException.ThrowIfNullOrWhiteSpace(instruction.GatewayOrderId);
        ArgumentException.ThrowIfNullOrWhiteSpace(instruction.RefundId);
        // Zero or negative refunds are refused. An already-refunded amount of zero is allowed.
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(instruction.AmountMinor);
        // Amounts above int.MaxValue are refused before any request is made.
        ArgumentOutOfRangeException.ThrowIfGreaterThan(instruction.AmountMinor, int.MaxValue);
        ArgumentOutOfRangeException.ThrowIfNegative(instruction.AlreadyRefundedMinor);
        ArgumentOutOfRangeException.ThrowIfGreaterThan(instruction.AlreadyRefundedMinor, int.MaxValue);

        var client = CreateClient();
        var (paymentId, payment) = await ReadSettledPaymentAsync(client, instruction.GatewayOrderId, ct);
        // The payment's own currency is checked, not the configured one, so a payment taken before
        // a currency change can still be refunded if its currency is one the plugin knows.
        if (GoCardlessCurrencies.FromAlpha(payment.CurrencyCode) is null)
            throw new InvalidOperationException(
                "GoCardless: the payment is in a currency this plugin does not settle in, so it cannot be refunded.");
        // A total that cannot be read stops the refund instead of being taken as zero.
        var refundedBefore = GoCardlessAmounts.ReadTotal(payment.AmountRefunded)
            ?? throw new InvalidOperationException(
                "GoCardless: the refunded total of the payment cannot be read, so nothing is refunded.");
        // GoCardless's amount_refunded already covering the host's earlier refunds plus this one
        // means this call repeats a refund that went through. Example: the host has refunded 500
        // and asks for 300. A refunded total of 800 or more is a retry, while a total of 500 leads
        // to a new refund of 300 with 800 as the total after.
        if (refundedBefore >= instruction.AlreadyRefundedMinor + instruction.AmountMinor)
            return await FindEarlierRefundAsync(client, paymentId, instruction.RefundId, ct);
        // Built on GoCardless's own refunded total, not the host's, so refunds the host has no
        // record of are counted too.
        var totalAfter = refundedBefore + instruction.AmountMinor;
        // Each part is at most int.MaxValue after the checks above, but their sum can still exceed
        // it, and then nothing is sent.
        if (totalAfter > int.MaxValue)
            throw new InvalidOperationException(
                "GoCardless: the refunded total would be more than GoCardless can hold, so nothing is refunded.");
        // The key depends on the host's refund id alone, so the same refund id always sends the
        // same key, whatever the amount.
        var idempotencyKey = GoCardlessRequestIds.ForRefund(instruction.RefundId);
        // The expected refunded total goes with this refund's amount and the host's refund id,
        // which FindEarlierRefundAsync matches on later.
        var refund = await client.CreateRefundAsync(
            paymentId, instruction.AmountMinor, totalAfter, instruction.RefundId, idempotencyKey, ct);
        var status = GoCardlessStatusWords.Parse(refund.Status, GoCardlessRefundStatus.Unknown);
        // A refund with no id, or with a status IsAccepted turns down, counts as not done, and the
        // host gets a rejection instead of an id.
        if (string.IsNullOrEmpty(refund.Id) || !IsAccepted(status))
        {
            Logger.LogWarning(
                "GoCardless refund of payment {PaymentId} ended with status {Status}", paymentId, status);
            throw new GoCardlessRejectedException(GoCardlessRejection.RefundNotDone);
        }
        return refund.Id;
    }

    // Accepted means GoCardless took the refund on; an unknown, cancelled, bounced or returned one
    // refunded nothing.
    private static bool IsAccepted(GoCardlessRefundStatus status) => status switch
    {
        GoCardlessRefundStatus.Created           => true,
        GoCardlessRefundStatus.PendingSubmission => true,
        GoCardlessRefundStatus.Submitted         => true,
        GoCardlessRefundStatus.Paid              => true,
        GoCardlessRefundStatus.Unknown           => false,
        GoCardlessRefundStatus.Cancelled         => false,
        GoCardlessRefundStatus.Bounced           => false,
        GoCardlessRefundStatus.FundsReturned     => false,
        _ => throw new ArgumentOutOfRangeException(nameof(status), status, "Unknown refund status."),
    };

    // The refund a retry names is the accepted one among the payment's refunds that carries the host's
    // refund id. Only one page is read, so when there are more a retry cannot be told from a new refund.
    private static async Task<string> FindEarlierRefundAsync(
        IGoCardlessApi client, string paymentId, string hostRefundId, CancellationToken ct)
    {
        var refunds = await client.ListRefundsAsync(paymentId, ct);
        // Matched on both the host's refund id and an accepted status, so an earlier failed
        // attempt under the same id is not taken for the refund.
        var found = refunds.Refunds.FirstOrDefault(r =>
            r.HostRefundId == hostRefundId
            && IsAccepted(GoCardlessStatusWords.Parse(r.Status, GoCardlessRefundStatus.Unknown)));
        // With no match, the message says whether more refunds existed than one page lists.
        return found?.Id ?? throw new InvalidOperationException(refunds.HasMore
            ? "GoCardless: the payment has more refunds than one page lists, so a retry cannot be told "
                + "from a new refund."
            : "GoCardless: the payment has already refunded this much, but no refund carries the host's "
                + "refund id, so nothing is refunded.");
    }

    // A refund needs the payment GoCardless made when the buyer paid, so the billing request is read
    // back first, and the payment must be confirmed or paid out.
    private static async Task<(string PaymentId, GoCardlessPayment Payment)> ReadSettledPaymentAsync(
        IGoCardlessApi client, string billingRequestId, CancellationToken ct)
    {
        var billingRequest = await client.GetBillingRequestAsync(billingRequestId, ct);
        if (!billingRequest.IsFor(billingRequestId))
            throw new InvalidOperationException(
                "GoCardless: the answer is not for the billing request that was asked for, so it cannot be refunded.");
        // Anything short of fulfilled, or fulfilled with no payment id, has nothing to refund.
        if (GoCardlessStatusWords.Parse(billingRequest.Status, GoCardlessBillingRequestStatus.Unknown)
                != GoCardlessBillingRequestStatus.Fulfilled
            || string.IsNullOrEmpty(billingRequest.PaymentId))
            throw new InvalidOperationException(
                "GoCardless: the billing request has no payment yet, so it cannot be refunded.");
        var payment = await client.GetPaymentAsync(billingRequest.PaymentId, ct);
        if (!payment.IsFor(billingRequest.PaymentId))
            throw new InvalidOperationException(
                "GoCardless: the answer is not for the payment that was asked for, so it cannot be refunded.");
        var state = GoCardlessStatusWords.Parse(payment.Status, GoCardlessPaymentStatus.Unknown);
        // Every other status, Unknown included, is refused before any refund request is sent.
        if (state is not (GoCardlessPaymentStatus.Confirmed or GoCardlessPaymentStatus.PaidOut))
            throw new InvalidOperationException(
                "GoCardless: the payment is not confirmed or paid out, so it cannot be refunded.");
        return (billingRequest.PaymentId, payment);
    }

    // The last-resort read when a lookup finds nothing here: a charge on the other side of a later mode
    // switch must not read as never having happened. The other mode is consulted only when its access
    // token is usable, so a missing token there reads as not found rather than as a configuration fault.
    private async Task ThrowWhenInTheOtherModeAsync(string billingRequestId, CancellationToken ct)
    {
        var mode = ConfiguredMode();
        var other = OtherMode(mode);
        // With no usable token in the other mode, the lookup ends here and the caller reports not
        // found.
        if (!HasUsableAccessToken(other))
            return;
        try
        {
            // Any failure other than not-found propagates, so an unreachable other mode is not
            // read as not found.
            await CreateClient(other).GetBillingRequestAsync(billingRequestId, ct);
        }
        catch (GoCardlessApiException e) when (e.IsResourceNotFound)
        {
            return;
        }

        // Reaching here means the other mode returned the billing request.
        throw new InvalidOperationException(
            $"GoCardless: the payment exists in {ModeName(other)} mode, " +
            $"but the plugin is set to {ModeName(mode)} mode. " +
            "Set the 'mode' setting to match the payment.");
    }

    private IGoCardlessApi CreateClient() => CreateClient(ConfiguredMode());

    private IGoCardlessApi CreateClient(GoCardlessMode mode)
    {
        var setting = AccessTokenSetting(mode);
        var token = ConfiguredAccessToken(mode)
            ?? throw new InvalidOperationException($"GoCardless: '{setting}' setting is required.");
        // The prefix is checked up front so a token left over from the other mode is named as a
        // configuration mistake rather than sent and read back as a credential fault.
        if (!GoCardlessAccessTokens.Matches(mode, token))
            throw new InvalidOperationException(
                $"GoCardless: the '{setting}' setting must start with '{GoCardlessAccessTokens.Prefix(mode)}'.");
        // A fresh client per call carries the mode and token read for this call.
        return new GoCardlessApiClient(_http, mode, token, Logger, _time);
    }

    // A mode is usable once its correctly shaped token is there, whichever mode is selected.
    private bool HasUsableAccessToken(GoCardlessMode mode)
    {
        var token = ConfiguredAccessToken(mode);
        return token is not null && GoCardlessAccessTokens.Matches(mode, token);
    }

    /// <summary>
    /// Whitespace-only settings count as absent, and the token is trimmed before use.
    /// </summary>
    private string? ConfiguredAccessToken(GoCardlessMode mode) =>
        GetConfig(AccessTokenSetting(mode))?.Trim() is { Length: > 0 } token ? token : null;

    private static string AccessTokenSetting(GoCardlessMode mode) => mode switch
    {
        GoCardlessMode.Sandbox => GoCardlessConfigKeys.SandboxAccessToken,
        GoCardlessMode.Live    => GoCardlessConfigKeys.LiveAccessToken,
        _ => throw new ArgumentOutOfRangeException(nameof(mode), mode, "Unknown GoCardless mode."),
    };

    // One signing secret per mode, like the tokens.
    private static string WebhookSecretSetting(GoCardlessMode mode) => mode switch
    {
        GoCardlessMode.Sandbox => GoCardlessConfigKeys.SandboxWebhookSecret,
        GoCardlessMode.Live    => GoCardlessConfigKeys.LiveWebhookSecret,
        _ => throw new ArgumentOutOfRangeException(nameof(mode), mode, "Unknown GoCardless mode."),
    };

    private static string ModeName(GoCardlessMode mode) => mode switch
    {
        GoCardlessMode.Sandbox => SandboxModeName,
        GoCardlessMode.Live    => LiveModeName,
        _ => throw new ArgumentOutOfRangeException(nameof(mode), mode, "Unknown GoCardless mode."),
    };

    private static GoCardlessMode OtherMode(GoCardlessMode mode) => mode switch
    {
        GoCardlessMode.Sandbox => GoCardlessMode.Live,
        GoCardlessMode.Live => GoCardlessMode.Sandbox,
        _ => throw new ArgumentOutOfRangeException(nameof(mode), mode, "Unknown GoCardless mode."),
    };

    private GoCardlessMode ConfiguredMode()
    {
        // An empty or missing setting means sandbox. The value is matched case-insensitively, so
        // "Live" selects live mode.
        var raw = GetConfig(GoCardlessConfigKeys.Mode)?.Trim();
        if (string.IsNullOrEmpty(raw))
            return GoCardlessMode.Sandbox;
        switch (raw.ToLowerInvariant())
        {
            case SandboxModeName:
                return GoCardlessMode.Sandbox;
            case LiveModeName:
                return GoCardlessMode.Live;
            default:
                throw new InvalidOperationException("GoCardless: the 'mode' setting must be 'sandbox' or 'live'.");
        }
    }

    private GoCardlessCurrency ConfiguredCurrency()
    {
        var configured = GetConfig(GoCardlessConfigKeys.Currency);
        // A blank setting falls back to EUR. The trimmed value must be one GoCardlessCurrencies
        // knows, or every call that reads the currency throws.
        var raw = string.IsNullOrWhiteSpace(configured) ? DefaultCurrency : configured.Trim();
        return GoCardlessCurrencies.FromAlpha(raw)
            ?? throw new InvalidOperationException(
                "GoCardless: '" + raw + "' is not a currency this plugin takes payments in.");
    }

    private bool ConfiguredBankDebitFallback()
    {
        var raw = GetConfig(GoCardlessConfigKeys.BankDebitFallback)?.Trim();
        // A missing setting means true. bool.TryParse takes "true" or "false" in any letter case
        // and rejects "1" or "yes".
        if (string.IsNullOrEmpty(raw))
            return true;
        if (!bool.TryParse(raw, out var value))
            throw new InvalidOperationException("GoCardless: the 'bank_debit_fallback' setting must be 'true' or 'false'.");
        return value;
    }

    private static void RequireHttpsReturnUrl(string returnUrl, string paramName)
    {
        if (!Uri.TryCreate(returnUrl, UriKind.Absolute, out var uri) || uri.Scheme != Uri.UriSchemeHttps)
            throw new ArgumentException("The return URL must be an absolute https address.", paramName);
    }

    private static async Task<string> OpenHostedPageAsync(IGoCardlessApi client, GoCardlessMode mode, string billingRequestId, string returnUrl, GoCardlessPrefill prefill, CancellationToken ct)
    {
        var raw = await client.CreateFlowAsync(billingRequestId, returnUrl, prefill, ct);
        // A null flow URL is treated like an unreadable answer.
        if (raw is null)
            throw new GoCardlessApiException(GoCardlessOperations.CreateFlow, GoCardlessFailureKind.UnreadableBody);
        // What the host will point the buyer at, so it must be GoCardless's own hosted page for the mode
        // (GoCardlessHosts).
        if (!GoCardlessHosts.IsHostedPageUrl(mode, raw))
            throw new GoCardlessRejectedException(GoCardlessRejection.ForeignHostedPage);
        return raw;
    }
}
