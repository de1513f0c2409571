using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using GoCardlessApi;
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Host;
using Hostpanel.Sdk.Plugins.Payment;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Renrelia.Hostpanel.Plugins.GoCardless.Application;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Tests;

/// <summary>
/// Joins the gateway as the example host does: settings under "gocardless", the named HttpClient
/// over a handler (the GoCardless stand-in, or a scripted one), and the gateway from a ServiceCollection.
/// </summary>
internal static class TestHost
{
    public const string SandboxToken = "sandbox_test_token";
    public const string SandboxSecret = "sandbox_test_secret";
    public const string LiveToken = "live_test_token";
    public const string ReturnUrl = "https://panel.example/return";

    public static GoCardlessApiStub NewApi() => new(SandboxToken, SandboxSecret, LiveToken, "live_test_secret");

    /// <summary>Sandbox, EUR, the sandbox token and secret, each replaceable; a null value removes the setting.</summary>
    public static GoCardlessPaymentGateway Gateway(HttpMessageHandler handler, TimeProvider? clock = null,
        params (string Key, string? Value)[] settings)
    {
        var values = new Dictionary<string, string?>
        {
            ["gocardless:mode"] = "sandbox",
            ["gocardless:sandbox_access_token"] = SandboxToken,
            ["gocardless:sandbox_webhook_secret"] = SandboxSecret,
            ["gocardless:currency"] = "EUR",
        };
        foreach (var (key, value) in settings)
            values["gocardless:" + key] = value;
        var services = new ServiceCollection()
            .AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(values).Build())
            .AddLogging();
        services.AddHttpClient(GoCardlessPaymentGateway.PluginId).ConfigurePrimaryHttpMessageHandler(() => handler);
        var provider = services.BuildServiceProvider();
        return clock is null
            ? ActivatorUtilities.CreateInstance<GoCardlessPaymentGateway>(provider)
            : new GoCardlessPaymentGateway(provider.GetRequiredService<IConfiguration>(),
                provider.GetRequiredService<ILogger<GoCardlessPaymentGateway>>(),
                provider.GetRequiredService<IHttpClientFactory>(), clock);
    }

    public static GoCardlessPaymentGateway Gateway(HttpMessageHandler handler, params (string Key, string? Value)[] settings)
        => Gateway(handler, null, settings);

    public static PaymentInstruction Order(string orderNumber = "INV-1", string? customerRef = null) => new()
    {
        OrderNumber = orderNumber, AmountMinor = 2500, ReturnUrl = ReturnUrl,
        SavePaymentMethod = customerRef is not null, CustomerRef = customerRef,
    };

    /// <summary>An order paid on the hosted page, saving the method; the bank moves it to the status given.</summary>
    public static async Task<(string OrderId, string PaymentId)> PaidOrderAsync(
        GoCardlessApiStub api, GoCardlessPaymentGateway gateway, string? bankStatus = "confirmed")
    {
        var customer = await gateway.EnsureCustomerAsync(new() { ClientReference = "client-1", Email = "a@example.com" }, default);
        var session = await gateway.CreatePaymentAsync(Order(customerRef: customer.CustomerRef), default);
        var paymentId = api.Sandbox.CompleteHostedPage(session.GatewayOrderId, "Test Bank", "42")!;
        if (bankStatus is not null)
            api.Sandbox.MovePayment(paymentId, bankStatus);
        return (session.GatewayOrderId, paymentId);
    }

    /// <summary>A webhook call as the host hands it on, signed with the given secret, or unsigned.</summary>
    public static PluginCall Delivery(string body, string? secret, IPluginHostApi host)
    {
        var headers = new Dictionary<string, IReadOnlyList<string>>();
        if (secret is not null)
            headers["Webhook-Signature"] = [Convert.ToHexStringLower(
                HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes(body)))];
        return new PluginCall(Encoding.UTF8.GetBytes(body), headers, host);
    }
}

/// <summary>The host panel's payment API, recording the orders it is asked to read.</summary>
internal sealed class RecordingHost : IPluginHostPaymentApi
{
    public List<string> Reads { get; } = [];

    public Task RequestOrderReadAsync(string orderId, CancellationToken ct)
    {
        Reads.Add(orderId);
        return Task.CompletedTask;
    }
}

/// <summary>A host that offers no payment API.</summary>
internal sealed class PlainHost : IPluginHostApi;

/// <summary>
/// Answers what the GoCardless stand-in can't: any status word, another resource's id, error
/// codes and broken answers. Routes are "METHOD /path"; every request is recorded.
/// </summary>
internal sealed class ScriptedApi : HttpMessageHandler
{
    private readonly Dictionary<string, Func<HttpRequestMessage, HttpResponseMessage>> _routes = new();

    public List<string> Requests { get; } = [];

    public List<string> Bodies { get; } = [];

    public ScriptedApi On(string route, HttpStatusCode status, string json) =>
        On(route, request => new HttpResponseMessage(status) { Content = new StringContent(json), RequestMessage = request });

    public ScriptedApi On(string route, Func<HttpRequestMessage, HttpResponseMessage> answer)
    {
        _routes[route] = answer;
        return this;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        var route = $"{request.Method} {request.RequestUri!.AbsolutePath}";
        Requests.Add(route);
        Bodies.Add(request.Content is null ? "" : await request.Content.ReadAsStringAsync(ct));
        return _routes.TryGetValue(route, out var answer)
            ? answer(request)
            : new HttpResponseMessage(HttpStatusCode.NotFound)
            {
                Content = new StringContent(
                    """{"error":{"type":"invalid_api_usage","errors":[{"reason":"resource_not_found"}]}}"""),
                RequestMessage = request,
            };
    }

    public static string BillingRequest(string status, string? payment = "PM1", string id = "BRQ1") =>
        new JsonObject
        {
            ["billing_requests"] = new JsonObject
            {
                ["id"] = id, ["status"] = status,
                ["links"] = new JsonObject { ["payment_request_payment"] = payment },
            },
        }.ToJsonString();

    public static string Payment(string status, string currency = "EUR", long refunded = 0) =>
        new JsonObject
        {
            ["payments"] = new JsonObject
            {
                ["id"] = "PM1", ["status"] = status, ["amount"] = 2500L, ["amount_refunded"] = refunded,
                ["currency"] = currency, ["links"] = new JsonObject { ["mandate"] = "MD1" },
            },
        }.ToJsonString();
}

/// <summary>A clock on which every timeout has already run out.</summary>
internal sealed class ExpiredClock : TimeProvider
{
    public override ITimer CreateTimer(TimerCallback callback, object? state, TimeSpan dueTime, TimeSpan period)
        => System.CreateTimer(callback, state, TimeSpan.Zero, period);
}
