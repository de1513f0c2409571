/*
 * Drives each public job of the GoCardless gateway through its HTTP calls to the in-process stub,
 * playing the payer and the bank through the stub's Sandbox calls. Each test gets a fresh stub and
 * gateway, because xUnit makes a new instance of the class for every test, so ids and state never
 * leak between tests. The helpers at the end chain the calls a saved method needs: customer first,
 * then begin, complete the hosted page, and complete.
 */
using System.Text.Json.Nodes;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Payment;
using Hostpanel.Sdk.Plugins.StoredCredentials;
using Renrelia.Hostpanel.Plugins.GoCardless.Application;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Tests;

/// <summary>One test a job of the gateway, over the GoCardless stand-in.</summary>
public sealed class GatewayJobTests
{
    private readonly GoCardlessApi.GoCardlessApiStub _api = TestHost.NewApi();
    private readonly GoCardlessPaymentGateway _gateway;

    public GatewayJobTests() => _gateway = TestHost.Gateway(_api);

    [Fact]
    public async Task CreatePayment_OpensABillingRequestOnTheSandboxHostedPage()
    {
        var session = await _gateway.CreatePaymentAsync(TestHost.Order(), default);

        // BRQ is the stub's prefix for billing requests, so the gateway order id is the billing
        // request itself.
        Assert.StartsWith("BRQ", session.GatewayOrderId);
        Assert.StartsWith("https://pay-sandbox.gocardless.com/", session.RedirectUrl);
        // Completing the page gives a payment id only when the request carried a payment.
        Assert.NotNull(_api.Sandbox.CompleteHostedPage(session.GatewayOrderId, "Test Bank", "42"));
    }

    [Fact]
    public async Task GetStatus_OfAConfirmedOrder_IsSucceededWithAmountCurrencyAndSavedMethod()
    {
        var (orderId, paymentId) = await TestHost.PaidOrderAsync(_api, _gateway);

        var status = await _gateway.GetStatusAsync(orderId, default);

        // 978 is the numeric code of EUR, the currency the test host is configured with.
        Assert.Equal((GatewayPaymentState.Succeeded, paymentId, 2500L, "978"),
            (status.State, status.TransactionId, status.AmountMinor, status.Currency));
        Assert.StartsWith("MD", status.SavedMethod!.Reference);
        Assert.Equal(("Test Bank", "42"), (status.SavedMethod.BankName, status.SavedMethod.BankAccountNumberEnding));
    }

    [Fact]
    public async Task Refund_GivesARefundId_AndTheSameRefundAgainGivesTheSameId()
    {
        var (orderId, _) = await TestHost.PaidOrderAsync(_api, _gateway);
        var refund = new RefundInstruction { GatewayOrderId = orderId, RefundId = "refund-1", AmountMinor = 500 };

        var first = await _gateway.RefundAsync(refund, default);

        Assert.StartsWith("RF", first);
        // The stub never refunds past the payment's amount and refuses a repeated Idempotency-Key,
        // so the same id back means no second refund was made.
        Assert.Equal(first, await _gateway.RefundAsync(refund, default));
    }

    [Fact]
    public async Task CancelPayment_OfAPendingOrder_IsCancelled()
    {
        var session = await _gateway.CreatePaymentAsync(TestHost.Order(), default);

        var result = await _gateway.CancelPaymentAsync(session.GatewayOrderId, default);

        // The order's billing request is still pending, a state the stub lets be cancelled.
        Assert.Equal(new PaymentCancelResult(PaymentCancelOutcome.Cancelled, session.GatewayOrderId), result);
    }

    [Fact]
    public async Task EnsureCustomer_GivesACustomer_AndTheSameOneWhenRepeated()
    {
        var context = new CredentialCustomerContext { ClientReference = "client-7", Email = "b@example.com" };

        var first = await _gateway.EnsureCustomerAsync(context, default);

        Assert.StartsWith("CU", first.CustomerRef);
        // The whole result must be equal, so the repeat may not create a second customer.
        Assert.Equal(first, await _gateway.EnsureCustomerAsync(context, default));
    }

    [Fact]
    public async Task BeginThenCompleteSaveMethod_GivesTheSavedMandateWithItsBankDetails()
    {
        var customer = await CustomerAsync();

        var mandate = await SaveMethodAsync(customer, "Second Bank", "77");

        Assert.Equal(("Second Bank", "77", SavedMethodKind.BankAccount),
            (mandate.BankName, mandate.BankAccountNumberEnding, mandate.Kind));
    }

    [Fact]
    public async Task ListMethods_GivesTheUsableMandates_OneDefault()
    {
        var customer = await CustomerAsync();
        var first = await SaveMethodAsync(customer, "First Bank", "11");
        var second = await SaveMethodAsync(customer, "Second Bank", "22");

        var methods = await _gateway.ListMethodsAsync(customer, default);

        // Mandates come back in the order they were saved.
        Assert.Equal([first.Reference, second.Reference], methods.Select(m => m.Reference));
        // Exactly one method is marked default even though none was set.
        Assert.Single(methods, m => m.IsDefault);
    }

    [Fact]
    public async Task SetDefaultMethod_MakesListMethodsMarkThatOneDefault()
    {
        var customer = await CustomerAsync();
        await SaveMethodAsync(customer, "First Bank", "11");
        var second = await SaveMethodAsync(customer, "Second Bank", "22");

        await _gateway.SetDefaultMethodAsync(customer, second.Reference, default);

        var methods = await _gateway.ListMethodsAsync(customer, default);
        Assert.Equal(second.Reference, Assert.Single(methods, m => m.IsDefault).Reference);
    }

    [Fact]
    public async Task RemoveMethod_LeavesTheMandateUnlisted()
    {
        var customer = await CustomerAsync();
        var mandate = await SaveMethodAsync(customer, "First Bank", "11");

        await _gateway.RemoveMethodAsync(customer, mandate.Reference, default);

        Assert.Empty(await _gateway.ListMethodsAsync(customer, default));
    }

    [Fact]
    public async Task Charge_IsUncertainWhileThePaymentIsPending()
    {
        var customer = await CustomerAsync();
        var mandate = await SaveMethodAsync(customer, "First Bank", "11");

        var result = await _gateway.ChargeAsync(Charge(customer, mandate.Reference), default);

        // A new payment stays pending_submission in the stub, so the charge can be neither
        // confirmed nor failed, and every detail field is null.
        Assert.Equal(new StoredChargeResult(StoredChargeOutcome.Uncertain, null, null, null, null), result);
    }

    [Fact]
    public async Task FindCharge_FindsIt_AndGivesSucceededWithTheAmountOnceTheBankConfirms()
    {
        var customer = await CustomerAsync();
        var mandate = await SaveMethodAsync(customer, "First Bank", "11");
        await _gateway.ChargeAsync(Charge(customer, mandate.Reference), default);
        // The lookup goes by the charge's IdempotencyKey, charge-1, and works before the bank has
        // acted.
        Assert.True((await _gateway.FindChargeAsync(customer, "charge-1", default)).Found);

        // The last payments event in the delivery is the created event of the charge's payment,
        // which gives the payment id that the bank step needs.
        var paymentId = (string)JsonNode.Parse(_api.Sandbox.DeliverWebhook().Body)!["events"]!.AsArray()
            .Last(e => (string?)e!["resource_type"] == "payments")!["links"]!["payment"]!;
        _api.Sandbox.MovePayment(paymentId, "confirmed");

        var found = await _gateway.FindChargeAsync(customer, "charge-1", default);
        // 1200 is the charged amount and 978 the EUR code. The success comes only from the status
        // the bank set.
        Assert.Equal(new StoredChargeLookup(true, StoredChargeOutcome.Succeeded, paymentId, 1200, "978", null), found);
    }

    [Fact]
    public async Task Handle_ASignedDelivery_Is200_AndAsksTheHostToReadTheOrder()
    {
        var (orderId, _) = await TestHost.PaidOrderAsync(_api, _gateway, bankStatus: null);
        var delivery = _api.Sandbox.DeliverWebhook();
        var host = new RecordingHost();

        // The delivery is signed with the sandbox webhook secret, the same one the stub signs
        // with, so the signature matches.
        var reply = await _gateway.HandleAsync(TestHost.Delivery(delivery.Body, TestHost.SandboxSecret, host), default);

        Assert.Equal(200, reply.Status);
        // The order id must be read exactly once through the host.
        Assert.Equal([orderId], host.Reads);
    }

    [Theory]
    [InlineData(TestHost.SandboxToken, PluginHealth.Healthy, GoCardlessConnectionReports.ConnectedDetail)]
    [InlineData("sandbox_wrong_token", PluginHealth.Unhealthy, GoCardlessConnectionReports.RefusedDetail)]
    public async Task ConnectionCheck_ReportsWhetherGoCardlessAcceptsTheToken(string token, PluginHealth health, string detail)
    {
        var gateway = TestHost.Gateway(_api, ("sandbox_access_token", token));

        // A refused token is reported as unhealthy rather than thrown.
        Assert.Equal(new(health, detail), await gateway.GetStatusAsync(default));
    }

    [Theory]
    [InlineData("EUR", "978")]
    [InlineData("GBP", "826")]
    public void CurrencyCode_IsTheNumericCodeOfTheConfiguredCurrency(string currency, string numeric)
    {
        Assert.Equal(numeric, TestHost.Gateway(_api, ("currency", currency)).CurrencyCode);
    }

    /// <summary>
    /// The client reference is always client-1, so every call in one test gives the same customer.
    /// </summary>
    private async Task<string> CustomerAsync() =>
        (await _gateway.EnsureCustomerAsync(new() { ClientReference = "client-1", Email = "a@example.com" }, default)).CustomerRef;

    /// <summary>
    /// The payer completes the hosted page between begin and complete. Without that step the
    /// request stays pending and nothing is saved.
    /// </summary>
    private async Task<SavedMethod> SaveMethodAsync(string customer, string bank, string ending)
    {
        var session = await _gateway.BeginSaveMethodAsync(new() { CustomerRef = customer, ReturnUrl = TestHost.ReturnUrl }, default);
        _api.Sandbox.CompleteHostedPage(session.SessionId, bank, ending);
        var result = await _gateway.CompleteSaveMethodAsync(session.SessionId, default);
        Assert.True(result.Saved);
        return result.Method!;
    }

    /// <summary>
    /// Later tests find the charge by this IdempotencyKey, and the currency is the gateway's own
    /// numeric code.
    /// </summary>
    private StoredChargeInstruction Charge(string customer, string mandate) => new()
    {
        CustomerRef = customer, MethodRef = mandate, AmountMinor = 1200, Currency = _gateway.CurrencyCode,
        IdempotencyKey = "charge-1", InvoiceReference = "INV-2",
    };
}
