using Renrelia.Hostpanel.Plugins.GoCardless.Domain;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Application.Interfaces;

/// Reads a *signed* body. The signature is checked by the endpoint before this
/// runs, so an unsigned body never gets as far as being parsed.
internal interface IGoCardlessWebhookReader
{
    /// The events in the body, or null when the body is not a webhook delivery at
    /// all — which the endpoint answers with a 400.
    IReadOnlyList<GoCardlessWebhookEvent>? Read(ReadOnlySpan<byte> body);
}
