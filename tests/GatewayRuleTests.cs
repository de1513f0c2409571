/*
 * Tests the GoCardless gateway's cancel, status, refund, webhook, connection-check, settings and
 * client rules against fake HTTP handlers. ScriptedApi answers the routes a test scripts and
 * records each request, and TestHost.NewApi is a backing store that lets a payment be created and
 * then read back. Each test builds a gateway over one of these handlers, calls one gateway method,
 * and then checks both the result and which requests were sent. Many tests assert that no request
 * or host read happened, which shows that a check ran before any network call. HangingApi never
 * answers, so tests can force a timeout.
 */
using System.Net;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Payment;
using Hostpanel.Sdk.Plugins.StoredCredentials;
using Renrelia.Hostpanel.Plugins.GoCardless.Application;
using Renrelia.Hostpanel.Plugins.GoCardless.Domain;
using Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Exceptions;
using Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Exceptions.Enums;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Tests;

/// <summary>The rules, branches and error paths the gateway's jobs rest on.</summary>
public sealed class GatewayRuleTests
{
    /// <summary>
    /// Short alias so the route scripts below stay on one line.
    /// </summary>
    private const HttpStatusCode Ok = HttpStatusCode.OK;
    /// <summary>
    /// A 422 body whose reason is cancellation_failed. The refusal test expects the gateway to turn
    /// this into a TooLate outcome instead of throwing.
    /// </summary>
    private const string CancellationRefused =
        """{"error":{"type":"invalid_state","errors":[{"reason":"cancellation_failed"}]}}""";
    /// <summary>
    /// One payments/failed event that links payment PM1. The failed-payment webhook test swaps PM1
    /// for the id of a payment it really created.
    /// </summary>
    private const string PaymentFailedEvent =
        """{"events":[{"resource_type":"payments","action":"failed","links":{"payment":"PM1"}}]}""";

    /// <summary>
    /// The billing request's status is checked first, and the payment's status only decides the
    /// outcome once the request is fulfilled. For example, the row ("fulfilled",
    /// "pending_submission") reads the request, follows its link to PM1, finds the payment still
    /// cancellable, posts the payment cancel and reports Cancelled with PM1. Rows with a null
    /// payment status have no payment link, so a fulfilled request with no payment is TooLate.
    /// </summary>
    [Theory]
    [InlineData("cancelled", null, PaymentCancelOutcome.AlreadyCancelled, "BRQ1", false)]
    [InlineData("pending", null, PaymentCancelOutcome.Cancelled, "BRQ1", true)]
    [InlineData("fulfilling", null, PaymentCancelOutcome.TooLate, null, false)]
    [InlineData("fulfilled", null, PaymentCancelOutcome.TooLate, null, false)]
    [InlineData("fulfilled", "cancelled", PaymentCancelOutcome.AlreadyCancelled, "PM1", false)]
    [InlineData("fulfilled", "pending_submission", PaymentCancelOutcome.Cancelled, "PM1", true)]
    [InlineData("fulfilled", "submitted", PaymentCancelOutcome.TooLate, null, false)]
    public async Task Cancel_FollowsTheBillingRequestThenItsPayment(
        string requestStatus, string? paymentStatus, PaymentCancelOutcome outcome, string? cancelledId, bool cancels)
    {
        // All four routes are scripted in every row, so the final assertion, not a missing route,
        // shows which cancel was posted.
        var api = new ScriptedApi()
            .On("GET /billing_requests/BRQ1", Ok, ScriptedApi.BillingRequest(requestStatus, paymentStatus is null ? null : "PM1"))
            .On("GET /payments/PM1", Ok, ScriptedApi.Payment(paymentStatus ?? ""))
            .On("POST /billing_requests/BRQ1/actions/cancel", Ok, "{}")
            .On("POST /payments/PM1/actions/cancel", Ok, "{}");

        var result = await TestHost.Gateway(api).CancelPaymentAsync("BRQ1", default);

        Assert.Equal(new PaymentCancelResult(outcome, cancelledId), result);
        // True only when some request ended in /actions/cancel, so rows that expect
        // AlreadyCancelled or TooLate prove that nothing was posted.
        Assert.Equal(cancels, api.Requests.Any(r => r.EndsWith("/actions/cancel")));
    }

    [Fact]
    public async Task Cancel_ThatGoCardlessRefuses_IsTooLate()
    {
        // A request that reads as pending and so gets a cancel POST. GoCardless refuses that POST
        // with the 422 body above.
        var api = new ScriptedApi()
            .On("GET /billing_requests/BRQ1", Ok, ScriptedApi.BillingRequest("pending"))
            .On("POST /billing_requests/BRQ1/actions/cancel", HttpStatusCode.UnprocessableEntity, CancellationRefused);

        var result = await TestHost.Gateway(api).CancelPaymentAsync("BRQ1", default);

        Assert.Equal(new PaymentCancelResult(PaymentCancelOutcome.TooLate), result);
    }

    /// <summary>
    /// In the first row the answer names BRQ2 although BRQ1 was asked for. In the second the
    /// request status is on_hold, and in the third the payment status is on_hold, a status the
    /// cancel rules do not map. Each row must throw before any POST is sent.
    /// </summary>
    [Theory]
    [InlineData("BRQ2", "pending", "pending_submission")]
    [InlineData("BRQ1", "on_hold", "pending_submission")]
    [InlineData("BRQ1", "fulfilled", "on_hold")]
    public async Task Cancel_OfAnAnswerForAnotherIdOrAnUnknownStatus_ThrowsAndCancelsNothing(
        string answeredId, string requestStatus, string paymentStatus)
    {
        var api = new ScriptedApi()
            .On("GET /billing_requests/BRQ1", Ok, ScriptedApi.BillingRequest(requestStatus, id: answeredId))
            .On("GET /payments/PM1", Ok, ScriptedApi.Payment(paymentStatus));

        await Assert.ThrowsAsync<InvalidOperationException>(() => TestHost.Gateway(api).CancelPaymentAsync("BRQ1", default));

        Assert.DoesNotContain(api.Requests, r => r.StartsWith("POST"));
    }

    /// <summary>
    /// A cancelled request, or a fulfilled request with no payment, maps to Failed. The payment's
    /// own status maps charged_back to Reversed and customer_approval_denied to Cancelled. The USD
    /// row is the only one in another currency, and its confirmed payment still reports Pending.
    /// </summary>
    [Theory]
    [InlineData("cancelled", null, "EUR", GatewayPaymentState.Failed)]
    [InlineData("fulfilled", null, "EUR", GatewayPaymentState.Failed)]
    [InlineData("fulfilled", "charged_back", "EUR", GatewayPaymentState.Reversed)]
    [InlineData("fulfilled", "customer_approval_denied", "EUR", GatewayPaymentState.Cancelled)]
    [InlineData("fulfilled", "confirmed", "USD", GatewayPaymentState.Pending)]
    public async Task GetStatus_MapsTheBillingRequestAndItsPayment(
        string requestStatus, string? paymentStatus, string currency, GatewayPaymentState state)
    {
        var api = new ScriptedApi()
            .On("GET /billing_requests/BRQ1", Ok, ScriptedApi.BillingRequest(requestStatus, paymentStatus is null ? null : "PM1"))
            .On("GET /payments/PM1", Ok, ScriptedApi.Payment(paymentStatus ?? "", currency));

        var status = await TestHost.Gateway(api).GetStatusAsync("BRQ1", default);

        // AmountMinor stays null in every row, including the ones that read a payment.
        Assert.Equal((state, null), (status.State, status.AmountMinor));
    }

    [Fact]
    public async Task GetStatus_OfAnOrderGoCardlessDoesNotKnow_IsFailedNotFound()
    {
        // No routes are scripted, so the lookup gets no answer. The result is expected to be
        // Failed with raw status not_found, not an exception.
        var status = await TestHost.Gateway(new ScriptedApi()).GetStatusAsync("BRQ1", default);

        Assert.Equal((GatewayPaymentState.Failed, "not_found"), (status.State, status.RawStatus));
    }

    [Fact]
    public async Task GetStatus_OfAnOrderFoundInTheOtherMode_ThrowsNamingThatMode()
    {
        // Both gateways share this one backing store, so the order created in live mode is visible
        // to the sandbox gateway's lookup.
        var api = TestHost.NewApi();
        var live = TestHost.Gateway(api, ("mode", "live"), ("live_access_token", TestHost.LiveToken));
        var session = await live.CreatePaymentAsync(TestHost.Order(), default);
        // The sandbox gateway also holds the live token. Its lookup can therefore find the order
        // in live mode and throw an error that names that mode.
        var sandbox = TestHost.Gateway(api, ("live_access_token", TestHost.LiveToken));

        var error = await Assert.ThrowsAsync<InvalidOperationException>(
            () => sandbox.GetStatusAsync(session.GatewayOrderId, default));

        Assert.Contains("exists in live mode", error.Message);
    }

    [Fact]
    public async Task Refund_OfAPaymentNotSettled_Throws()
    {
        var api = TestHost.NewApi();
        var gateway = TestHost.Gateway(api);
        // A bankStatus of null leaves the paid order's payment unsettled, and RefundAsync must
        // refuse to refund it.
        var (orderId, _) = await TestHost.PaidOrderAsync(api, gateway, bankStatus: null);

        await Assert.ThrowsAsync<InvalidOperationException>(() => gateway.RefundAsync(
            new RefundInstruction { GatewayOrderId = orderId, RefundId = "r1", AmountMinor = 500 }, default));
    }

    /// <summary>
    /// The first row has a zero amount. The second has 2147483648, which is int.MaxValue + 1. The
    /// third has a negative already-refunded total. All three must throw
    /// ArgumentOutOfRangeException before any request is sent.
    /// </summary>
    [Theory]
    [InlineData(0L, 0L)]
    [InlineData(2147483648L, 0L)]
    [InlineData(100L, -1L)]
    public async Task Refund_OfABadAmount_IsRefusedBeforeAnyCall(long amount, long alreadyRefunded)
    {
        var api = new ScriptedApi();

        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => TestHost.Gateway(api).RefundAsync(new RefundInstruction
        {
            GatewayOrderId = "BRQ1", RefundId = "r1", AmountMinor = amount, AlreadyRefundedMinor = alreadyRefunded,
        }, default));

        Assert.Empty(api.Requests);
    }

    [Fact]
    public async Task Refund_AfterAnEarlierOne_IsANewRefundOnGoCardlessTotal_AndItsRetryFindsIt()
    {
        var api = TestHost.NewApi();
        var gateway = TestHost.Gateway(api);
        var (orderId, _) = await TestHost.PaidOrderAsync(api, gateway);
        // First refund of 500 minor units under refund id r1.
        var first = await gateway.RefundAsync(new() { GatewayOrderId = orderId, RefundId = "r1", AmountMinor = 500 }, default);
        // A second refund of 300 under a new refund id, carrying the 500 already refunded.
        var second = new RefundInstruction { GatewayOrderId = orderId, RefundId = "r2", AmountMinor = 300, AlreadyRefundedMinor = 500 };

        var id = await gateway.RefundAsync(second, default);

        // The second refund must be a new GoCardless refund, not a read-back of the first.
        Assert.NotEqual(first, id);
        // Repeating the same instruction must return the id from the first attempt, so a retry
        // never refunds twice.
        Assert.Equal(id, await gateway.RefundAsync(second, default));
    }

    [Fact]
    public async Task Refund_AnsweredCancelled_IsRejected()
    {
        // The refund POST returns 201 Created, but the body's status is cancelled. A success
        // status code alone must not count as a refund done.
        var api = new ScriptedApi()
            .On("GET /billing_requests/BRQ1", Ok, ScriptedApi.BillingRequest("fulfilled"))
            .On("GET /payments/PM1", Ok, ScriptedApi.Payment("confirmed"))
            .On("POST /refunds", HttpStatusCode.Created, """{"refunds":{"id":"RF1","status":"cancelled"}}""");

        var error = await Assert.ThrowsAsync<GoCardlessRejectedException>(() => TestHost.Gateway(api).RefundAsync(
            new RefundInstruction { GatewayOrderId = "BRQ1", RefundId = "r1", AmountMinor = 500 }, default));

        Assert.Equal(Domain.Enums.GoCardlessRejection.RefundNotDone, error.Rejection);
    }

    [Fact]
    public async Task Webhook_WithoutASecret_Is503()
    {
        // Clears the sandbox webhook secret. Deliveries can then not be verified and get 503,
        // whatever signature they carry.
        var gateway = TestHost.Gateway(new ScriptedApi(), ("sandbox_webhook_secret", null));

        var reply = await gateway.HandleAsync(TestHost.Delivery(PaymentFailedEvent, "", new RecordingHost()), default);

        Assert.Equal(503, reply.Status);
    }

    /// <summary>
    /// A missing signature and one made with another secret both get 498. A correctly signed body
    /// that is not a delivery gets 400. In every row no lookup and no host read may happen.
    /// </summary>
    [Theory]
    [InlineData(null, PaymentFailedEvent, 498)]
    [InlineData("another_secret", PaymentFailedEvent, 498)]
    [InlineData(TestHost.SandboxSecret, "not a delivery", 400)]
    public async Task Webhook_UnsignedOrNotADelivery_IsRefusedWithoutReads(string? signedWith, string body, int status)
    {
        var api = new ScriptedApi();
        var host = new RecordingHost();

        var reply = await TestHost.Gateway(api).HandleAsync(TestHost.Delivery(body, signedWith, host), default);

        Assert.Equal(status, reply.Status);
        Assert.Empty(api.Requests);
        Assert.Empty(host.Reads);
    }

    [Fact]
    public async Task Webhook_ForAFailedPayment_FindsItsOrderAndAsksTheHostToReadIt()
    {
        var api = TestHost.NewApi();
        var gateway = TestHost.Gateway(api);
        // The payment is created with bank status failed, so the event really concerns a failed
        // payment that traces back to orderId.
        var (orderId, paymentId) = await TestHost.PaidOrderAsync(api, gateway, bankStatus: "failed");
        var host = new RecordingHost();

        var reply = await gateway.HandleAsync(TestHost.Delivery(
            PaymentFailedEvent.Replace("PM1", paymentId), TestHost.SandboxSecret, host), default);

        // A 200 reply, plus exactly one host read, for the order that owns the payment.
        Assert.Equal((200, orderId), (reply.Status, Assert.Single(host.Reads)));
    }

    [Fact]
    public async Task Webhook_WhoseLookupFails_Is503AndReadsNothing()
    {
        // The payment lookup fails with a 500. The webhook must reply 503 and not ask the host to
        // read anything it could not resolve.
        var api = new ScriptedApi().On("GET /payments/PM1", HttpStatusCode.InternalServerError, "");
        var host = new RecordingHost();

        var reply = await TestHost.Gateway(api).HandleAsync(
            TestHost.Delivery(PaymentFailedEvent, TestHost.SandboxSecret, host), default);

        Assert.Equal(503, reply.Status);
        Assert.Empty(host.Reads);
    }

    [Fact]
    public async Task Webhook_ToAHostWithoutThePaymentApi_Is200AndLooksNothingUp()
    {
        var api = new ScriptedApi();

        // PlainHost offers no payment API to read from. The delivery is acknowledged with 200 and
        // the event is never looked up.
        var reply = await TestHost.Gateway(api).HandleAsync(
            TestHost.Delivery(PaymentFailedEvent, TestHost.SandboxSecret, new PlainHost()), default);

        Assert.Equal(200, reply.Status);
        Assert.Empty(api.Requests);
    }

    /// <summary>
    /// GET /creditors is the connection probe. 200 is healthy, 403 is an unhealthy refusal, 429 is
    /// a degraded rate limit, and 502 is an unhealthy outage.
    /// </summary>
    [Theory]
    [InlineData(HttpStatusCode.OK, PluginHealth.Healthy, GoCardlessConnectionReports.ConnectedDetail)]
    [InlineData(HttpStatusCode.Forbidden, PluginHealth.Unhealthy, GoCardlessConnectionReports.RefusedDetail)]
    [InlineData(HttpStatusCode.TooManyRequests, PluginHealth.Degraded, GoCardlessConnectionReports.RateLimitedDetail)]
    [InlineData(HttpStatusCode.BadGateway, PluginHealth.Unhealthy, GoCardlessConnectionReports.UnavailableDetail)]
    public async Task ConnectionCheck_ClassifiesGoCardlessAnswer(HttpStatusCode answer, PluginHealth health, string detail)
    {
        var api = new ScriptedApi().On("GET /creditors", answer, "{}");

        Assert.Equal(new(health, detail), await TestHost.Gateway(api).GetStatusAsync(default));
    }

    [Fact]
    public async Task ConnectionCheck_ThatTimesOut_IsUnavailable()
    {
        // HangingApi never replies, and with ExpiredClock the probe ends as a timeout, which is
        // reported as UnavailableDetail.
        var report = await TestHost.Gateway(new HangingApi(), new ExpiredClock()).GetStatusAsync(default);

        Assert.Equal(GoCardlessConnectionReports.UnavailableDetail, report.Detail);
    }

    /// <summary>
    /// The first row has no token. The second has a live-prefixed token in sandbox mode. The third
    /// has an unknown mode. Each must return the shared NotConfigured report instance and send
    /// nothing.
    /// </summary>
    [Theory]
    [InlineData("sandbox", null)]
    [InlineData("sandbox", "live_abc")]
    [InlineData("test", TestHost.SandboxToken)]
    public async Task ConnectionCheck_WithoutAUsableTokenOrMode_IsNotConfiguredAndCallsNothing(string mode, string? token)
    {
        var api = new ScriptedApi();

        var report = await TestHost.Gateway(api, ("mode", mode), ("sandbox_access_token", token)).GetStatusAsync(default);

        Assert.Same(GoCardlessConnectionReports.NotConfigured, report);
        Assert.Empty(api.Requests);
    }

    [Theory]
    [InlineData("LIVE", "live_access_token", TestHost.LiveToken)]
    [InlineData("", "sandbox_access_token", TestHost.SandboxToken)]
    public async Task Settings_ModeIsMatchedInAnyCase_AndEmptyMeansSandbox(string mode, string tokenSetting, string token)
    {
        // The sandbox token is cleared first and the row's own token is listed after it. In the
        // LIVE row only the live token can make the probe healthy, and the empty-mode row shows
        // that an empty mode uses the sandbox token.
        var gateway = TestHost.Gateway(TestHost.NewApi(), ("mode", mode), ("sandbox_access_token", null), (tokenSetting, token));

        Assert.Equal(PluginHealth.Healthy, (await gateway.GetStatusAsync(default)).Health);
    }

    [Fact]
    public async Task Settings_AnyOtherModeOrAnUnknownCurrency_Throws()
    {
        var api = new ScriptedApi();

        await Assert.ThrowsAsync<InvalidOperationException>(
            () => TestHost.Gateway(api, ("mode", "production")).CreatePaymentAsync(TestHost.Order(), default));
        // A currency setting of USD makes CurrencyCode throw as soon as it is read, with no
        // request involved.
        Assert.Throws<InvalidOperationException>(() => TestHost.Gateway(api, ("currency", "USD")).CurrencyCode);
        Assert.Empty(api.Requests);
    }

    /// <summary>
    /// A missing setting sends fallback_enabled true, and FALSE in capitals sends false.
    /// </summary>
    [Theory]
    [InlineData(null, "\"fallback_enabled\":true")]
    [InlineData("FALSE", "\"fallback_enabled\":false")]
    public async Task Settings_BankDebitFallback_IsSentAsConfigured(string? setting, string sent)
    {
        var api = new ScriptedApi();

        // No route is scripted, so the create fails with GoCardlessApiException after its first
        // body has already been recorded for the check below.
        await Assert.ThrowsAsync<GoCardlessApiException>(
            () => TestHost.Gateway(api, ("bank_debit_fallback", setting)).CreatePaymentAsync(TestHost.Order(), default));

        Assert.Contains(sent, api.Bodies[0]);
    }

    [Fact]
    public async Task Settings_ABankDebitFallbackNotTrueOrFalse_OrAPlainHttpReturnUrl_IsRefusedBeforeAnyCall()
    {
        var api = new ScriptedApi();

        // A fallback value other than true or false throws InvalidOperationException. An http
        // return URL throws ArgumentException. Neither may reach the API.
        await Assert.ThrowsAsync<InvalidOperationException>(
            () => TestHost.Gateway(api, ("bank_debit_fallback", "yes")).CreatePaymentAsync(TestHost.Order(), default));
        await Assert.ThrowsAsync<ArgumentException>(() => TestHost.Gateway(api).CreatePaymentAsync(
            TestHost.Order() with { ReturnUrl = "http://panel.example/return" }, default));
        Assert.Empty(api.Requests);
    }

    [Fact]
    public async Task Client_ARepeatedCreate_ReadsBackWhatTheFirstOneMade()
    {
        var gateway = TestHost.Gateway(TestHost.NewApi());

        var first = await gateway.CreatePaymentAsync(TestHost.Order(), default);

        // Creating the same order twice against the same store must give back the billing request
        // the first call made, not a second one.
        Assert.Equal(first.GatewayOrderId, (await gateway.CreatePaymentAsync(TestHost.Order(), default)).GatewayOrderId);
    }

    [Fact]
    public async Task Client_A422OnAMandatePayment_MakesTheChargeRefused()
    {
        // The mandate reads as active, but the payment POST is refused with 422
        // mandate_is_inactive. ChargeAsync must report Refused and not throw.
        var api = new ScriptedApi()
            .On("GET /mandates/MD1", Ok, """{"mandates":{"id":"MD1","status":"active","links":{"customer":"CU1"}}}""")
            .On("POST /payments", HttpStatusCode.UnprocessableEntity,
                """{"error":{"type":"invalid_state","errors":[{"reason":"mandate_is_inactive"}]}}""");

        var result = await TestHost.Gateway(api).ChargeAsync(new StoredChargeInstruction
        {
            CustomerRef = "CU1", MethodRef = "MD1", AmountMinor = 100, Currency = "978", IdempotencyKey = "k1",
        }, default);

        Assert.Equal(StoredChargeOutcome.Refused, result.Outcome);
    }

    [Theory]
    [InlineData("slow", nameof(GoCardlessFailureKind.Timeout))]
    [InlineData("oversized", nameof(GoCardlessFailureKind.Transport))]
    [InlineData("redirected", nameof(GoCardlessFailureKind.RedirectedAway))]
    public async Task Client_ABrokenAnswer_GivesItsFailureKind(string broken, string kind)
    {
        // The oversized body is 1024 × 1024 + 1 spaces. The redirected case returns a response
        // whose RequestMessage points at another host.
        HttpMessageHandler api = broken == "slow" ? new HangingApi() : new ScriptedApi().On("GET /billing_requests/BRQ1",
            request => new HttpResponseMessage(Ok)
            {
                Content = new StringContent(broken == "oversized" ? new string(' ', 1024 * 1024 + 1) : "{}"),
                RequestMessage = broken == "redirected" ? new(HttpMethod.Get, "https://elsewhere.example/billing_requests/BRQ1") : request,
            });

        var error = await Assert.ThrowsAsync<GoCardlessApiException>(
            () => TestHost.Gateway(api, broken == "slow" ? new ExpiredClock() : null).GetStatusAsync("BRQ1", default));

        // The kind is compared by name because InlineData carries nameof strings.
        Assert.Equal(kind, error.Kind.ToString());
    }

    [Fact]
    public async Task FindCharge_ReadsAtMostTenPages_ThenThrowsRatherThanSayNotFound()
    {
        // Every page holds one payment whose chargeKey never matches k1, plus an after cursor, so
        // paging would never end on its own.
        var api = new ScriptedApi().On("GET /payments", Ok,
            """{"payments":[{"id":"PM1","status":"confirmed","metadata":{"chargeKey":"other"}}],"meta":{"cursors":{"after":"PM1"}}}""");

        await Assert.ThrowsAsync<InvalidOperationException>(() => TestHost.Gateway(api).FindChargeAsync("CU1", "k1", default));

        // Exactly ten page reads before the gateway gives up and throws, rather than reporting the
        // charge as not found.
        Assert.Equal(10, api.Requests.Count);
    }
}

/// <summary>A GoCardless that never answers.</summary>
internal sealed class HangingApi : HttpMessageHandler
{
    /// <summary>
    /// Waits until the request's token is cancelled, so every call to this handler ends by
    /// cancellation.
    /// </summary>
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        // With an infinite delay this only finishes when ct is cancelled, and then it throws.
        await Task.Delay(Timeout.Infinite, ct);
        // Gives the method an ending on every path. The delay above always throws first.
        throw new InvalidOperationException("unreachable");
    }
}
