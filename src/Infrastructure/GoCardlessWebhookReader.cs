using System.Text.Json;
using Renrelia.Hostpanel.Plugins.GoCardless.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.GoCardless.Domain;
using Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure;

/// <summary>
/// `System.Text.Json` reader over the GoCardless events envelope. Null on any parse failure so
/// callers fail closed when the body is not an events list.
/// </summary>
internal sealed class GoCardlessWebhookReader : IGoCardlessWebhookReader
{
    private static readonly JsonSerializerOptions JsonOptions = new();

    public IReadOnlyList<GoCardlessWebhookEvent>? Read(ReadOnlySpan<byte> body)
    {
        try
        {
            var wire = JsonSerializer.Deserialize<GoCardlessWebhookWire>(body, JsonOptions);
            return wire?.Events?
                .OfType<GoCardlessEventWire>()
                .Select(static e => e.ToDomain())
                .ToList();
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
