using Hostpanel.Sdk.Plugins.Host;
using Hostpanel.Sdk.Plugins.Payment;

namespace GoCardlessHost;

/// <summary>
/// The host panel's payment API as far as a webhook needs it: asked to read an order, it reads the
/// order's status through the gateway, as the panel would, and prints it.
/// </summary>
internal sealed class ExampleHost(IPaymentPlugin gateway) : IPluginHostPaymentApi
{
    public async Task RequestOrderReadAsync(string orderId, CancellationToken ct)
    {
        var status = await gateway.GetStatusAsync(orderId, ct);
        Console.WriteLine($"host: order {orderId} read again: {status.State} ({status.RawStatus})");
    }
}
