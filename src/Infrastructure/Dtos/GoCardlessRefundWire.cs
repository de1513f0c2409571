/*
 * Holds a deserialized refund with its status and string metadata, and maps it to the domain
 * GoCardlessRefund.
 */
namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

using System.Text.Json.Serialization;
using Renrelia.Hostpanel.Plugins.GoCardless.Domain;

internal sealed record GoCardlessRefundWire(
    [property: JsonPropertyName(GoCardlessMembers.Id)] string Id,
    [property: JsonPropertyName(GoCardlessMembers.Status)] string Status,
    [property: JsonPropertyName(GoCardlessMembers.Metadata)] Dictionary<string, string>? Metadata = null)
{
    public GoCardlessRefund ToDomain()
    {
        string? refundId = null;
        // The refund identifier is read back from metadata. It stays null when either the metadata
        // or that key is missing.
        this.Metadata?.TryGetValue(GoCardlessMembers.RefundId, out refundId);
        return new GoCardlessRefund(this.Id, this.Status, refundId);
    }
}
