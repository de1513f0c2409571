using System.Security.Cryptography;
using System.Text;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Domain;

/// <summary>
/// GoCardless signs the webhook body with the webhook endpoint secret and sends
/// the hex digest in the Webhook-Signature header.
/// </summary>
internal static class GoCardlessWebhookSignature
{
    public const string HeaderName = "Webhook-Signature";

    public static bool Matches(ReadOnlySpan<byte> body, string? signature, string secret)
    {
        if (string.IsNullOrWhiteSpace(signature))
        {
            return false;
        }

        // Convert.ToHexString writes upper case, so the header is trimmed and upper-cased before
        // comparing, and a lower-case digest still matches.
        var expected = Convert.ToHexString(HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret), body));
        var received = Encoding.ASCII.GetBytes(signature.Trim().ToUpperInvariant());
        return CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(expected), received);
    }
}
