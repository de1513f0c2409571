/*
 * Runs each job of the GoCardless payment gateway once, in the order a panel would use them,
 * against an in-process handler that keeps GoCardless's state. The gateway is built from a DI
 * container that supplies settings, logging and a named HttpClient, and that HttpClient's only
 * handler is the stub. Between gateway calls, the stub's Sandbox calls play the payer, the bank
 * and the webhook sender, and later steps depend on what earlier ones left behind. For example,
 * the refund needs the confirmed payment, and the charge needs the mandate that the first hosted
 * page created.
 */
using System.Text;
using GoCardlessApi;
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Payment;
using Hostpanel.Sdk.Plugins.StoredCredentials;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Renrelia.Hostpanel.Plugins.GoCardless.Application;

namespace GoCardlessHost;

/// <summary>
/// Does the host panel's part (settings, logging, the named HttpClient, the host API), creates the
/// gateway as the panel does, and runs each of its jobs once against the GoCardless stand-in.
/// </summary>
internal static class Program
{
    private const string ReturnUrl = "https://panel.example/return";

    public static async Task Main()
    {
        // Nothing is ever cancelled here, so every call runs to completion.
        var ct = CancellationToken.None;
        // GoCardless's API stands in here, in the process; its state lives in this one handler.
        var api = new GoCardlessApiStub("sandbox_example_token", "example_webhook_secret", "live_example_token", "");
        // Sandbox mode makes the gateway read the sandbox_ keys. EUR makes CurrencyCode the
        // numeric code "978".
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["gocardless:mode"] = "sandbox",
            ["gocardless:sandbox_access_token"] = "sandbox_example_token",
            ["gocardless:sandbox_webhook_secret"] = "example_webhook_secret",
            ["gocardless:currency"] = "EUR",
        }).Build();
        var services = new ServiceCollection()
            .AddSingleton<IConfiguration>(configuration)
            .AddLogging(logging => logging.AddSimpleConsole(console => console.SingleLine = true)
                .AddFilter("System.Net.Http", LogLevel.Warning));
        // The handler is registered under the gateway's PluginId, so only the HttpClient of that
        // name sends its requests to the stub instead of over the network.
        services.AddHttpClient(GoCardlessPaymentGateway.PluginId).ConfigurePrimaryHttpMessageHandler(() => api);
        await using var provider = services.BuildServiceProvider();
        // ActivatorUtilities resolves the gateway's constructor parameters from the provider, so
        // the gateway gets the configuration, loggers and HttpClient factory registered above.
        var gateway = ActivatorUtilities.CreateInstance<GoCardlessPaymentGateway>(provider);

        // This overload takes no order id: it is the connection check, and it reports healthy only
        // while the stub accepts the configured token.
        var connection = await gateway.GetStatusAsync(ct);
        Console.WriteLine($"connection check: {connection.Health}: {connection.Detail}");
        Console.WriteLine($"currency code: {gateway.CurrencyCode}");

        var customer = await gateway.EnsureCustomerAsync(
            new CredentialCustomerContext { ClientReference = "client-42", Email = "ana@example.com" }, ct);
        Console.WriteLine($"customer: {customer.CustomerRef}");

        var session = await gateway.CreatePaymentAsync(new PaymentInstruction
        {
            OrderNumber = "INV-1", AmountMinor = 2500, ReturnUrl = ReturnUrl, Description = "Hosting, December",
            SavePaymentMethod = true, CustomerRef = customer.CustomerRef, PayerEmail = "ana@example.com",
            PayerName = "Ana Lopez", Language = "en", BillingCountry = "ie",
        }, ct);
        Console.WriteLine($"payment {session.GatewayOrderId}: send the buyer to {session.RedirectUrl}");

        // The request carries a payment, so the stub returns that payment's id and never null
        // here. The mandate made with it becomes the customer's first saved method.
        var paymentId = api.Sandbox.CompleteHostedPage(session.GatewayOrderId, "Example Bank", "42")!;
        Console.WriteLine($"the payer completed the hosted page: payment {paymentId}");
        await PrintStatusAsync(gateway, session.GatewayOrderId, ct);
        // The stub refunds only confirmed or paid_out payments, so the refund below would fail
        // without this step.
        api.Sandbox.MovePayment(paymentId, "confirmed");
        Console.WriteLine("the bank confirmed the payment");
        await PrintStatusAsync(gateway, session.GatewayOrderId, ct);

        var refund = new RefundInstruction { GatewayOrderId = session.GatewayOrderId, RefundId = "refund-1", AmountMinor = 500 };
        Console.WriteLine($"refund: {await gateway.RefundAsync(refund, ct)}");
        // A repeat with the same RefundId must not refund again, so it is expected to give back
        // the first refund's id.
        Console.WriteLine($"the same refund again: {await gateway.RefundAsync(refund, ct)}");

        var methods = await gateway.ListMethodsAsync(customer.CustomerRef, ct);
        PrintMethods(methods);
        // Only one mandate exists at this point, the one from the hosted page, so index 0 is
        // always that mandate.
        var mandate = methods[0].Reference;
        await gateway.SetDefaultMethodAsync(customer.CustomerRef, mandate, ct);
        Console.WriteLine($"default method set: {mandate}");

        var charge = await gateway.ChargeAsync(new StoredChargeInstruction
        {
            CustomerRef = customer.CustomerRef, MethodRef = mandate, AmountMinor = 1200,
            Currency = gateway.CurrencyCode, IdempotencyKey = "charge-INV-2", InvoiceReference = "INV-2",
        }, ct);
        Console.WriteLine($"charge: {charge.Outcome}");
        var found = await gateway.FindChargeAsync(customer.CustomerRef, "charge-INV-2", ct);
        Console.WriteLine($"find charge: found {found.Found}, {found.Outcome}");

        // DeliverWebhook sends every event not yet delivered, so this body also carries all
        // earlier events, not only the charge-back.
        api.Sandbox.MovePayment(paymentId, "charged_back");
        var delivery = api.Sandbox.DeliverWebhook();
        // The body is passed as the exact bytes that were signed, because re-serialising it could
        // change the HMAC.
        var reply = await gateway.HandleAsync(new PluginCall(
            Encoding.UTF8.GetBytes(delivery.Body),
            new Dictionary<string, IReadOnlyList<string>> { ["Webhook-Signature"] = [delivery.Signature] },
            new ExampleHost(gateway)), ct);
        Console.WriteLine($"webhook: {reply.Status} {Encoding.UTF8.GetString(reply.Body)}");

        // Nobody completes this request's hosted page, so it stays pending, and pending is a state
        // the stub lets a billing request be cancelled from.
        var second = await gateway.CreatePaymentAsync(new PaymentInstruction
        {
            OrderNumber = "INV-3", AmountMinor = 900, ReturnUrl = ReturnUrl,
        }, ct);
        var cancel = await gateway.CancelPaymentAsync(second.GatewayOrderId, ct);
        Console.WriteLine($"cancel payment {second.GatewayOrderId}: {cancel.Outcome}");

        var save = await gateway.BeginSaveMethodAsync(
            new SaveMethodContext { CustomerRef = customer.CustomerRef, ReturnUrl = ReturnUrl }, ct);
        Console.WriteLine($"save a method: send the buyer to {save.RedirectUrl}");
        // For a mandate-only request, the call returns null, so its result is not used.
        api.Sandbox.CompleteHostedPage(save.SessionId, "Second Bank", "77");
        var saved = await gateway.CompleteSaveMethodAsync(save.SessionId, ct);
        Console.WriteLine($"saved: {saved.Saved}, {saved.Method?.Reference} at {saved.Method?.BankName} ending {saved.Method?.BankAccountNumberEnding}");

        // Saved is printed true above, so Method is expected to be non-null.
        await gateway.RemoveMethodAsync(customer.CustomerRef, saved.Method!.Reference, ct);
        Console.WriteLine($"removed {saved.Method.Reference}");
        PrintMethods(await gateway.ListMethodsAsync(customer.CustomerRef, ct));

        // An http return URL is refused with ArgumentException before anything is sent, and this
        // step shows that.
        try
        {
            await gateway.CreatePaymentAsync(new PaymentInstruction
            {
                OrderNumber = "INV-4", AmountMinor = 100, ReturnUrl = "http://panel.example/return",
            }, ct);
        }
        catch (ArgumentException e)
        {
            Console.WriteLine($"refused as expected: {e.Message}");
        }
    }

    /// <summary>
    /// Amount and currency are printed only when the status carries an amount.
    /// </summary>
    private static async Task PrintStatusAsync(IPaymentPlugin gateway, string orderId, CancellationToken ct)
    {
        var status = await gateway.GetStatusAsync(orderId, ct);
        Console.WriteLine($"status: {status.State} ({status.RawStatus})"
            + (status.AmountMinor is { } amount ? $", {amount} in {status.Currency}" : "")
            + $", saved method {status.SavedMethod?.Reference ?? "none"}");
    }

    private static void PrintMethods(IReadOnlyList<SavedMethod> methods)
    {
        foreach (var method in methods)
            Console.WriteLine($"method {method.Reference}: {method.BankName} ending {method.BankAccountNumberEnding}"
                + (method.IsDefault ? " (default)" : ""));
    }
}
