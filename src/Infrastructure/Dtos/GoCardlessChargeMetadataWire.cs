namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

using System.Text.Json.Serialization;

/// <summary>Our per-charge identifier, sent as payment metadata.</summary>
internal sealed record GoCardlessChargeMetadataWire(
    [property: JsonPropertyName(GoCardlessMembers.ChargeKey)] string ChargeKey);
