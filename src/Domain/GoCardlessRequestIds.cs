using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Domain;

/// <summary>
/// Bounds GoCardless's Idempotency-Key against every host.
/// </summary>
/// <remarks>
/// GoCardless rejects an <c>Idempotency-Key</c> above 500 characters with no replay.
/// The host assigns invoice references with no length cap, so a readable key would
/// inherit bills that can never be charged. A key instead digests the identity the
/// request is about: one identity always yields the same key — which is what replay
/// protection needs — while any change to it yields a new one. Digesting also keeps
/// the fields this host controls out of the key itself.
/// </remarks>
internal static class GoCardlessRequestIds
{
    /// <summary>
    /// Each request kind has its own prefix, so ForCustomer("42") and ForRefund("42") digest the
    /// same text but still give different keys.
    /// </summary>
    private const string BillingRequestPrefix = "billing-request";
    private const string RefundPrefix = "refund";
    private const string CustomerPrefix = "customer";
    private const string ChargePrefix = "charge";
    /// <summary>
    /// Joining with a separator keeps the fields ("12", "3") and ("1", "23") from producing the
    /// same text and the same key.
    /// </summary>
    private const char FieldSeparator = '\n';

    /// <param name="orderNumber">Invoice number being settled.</param>
    /// <param name="amountMinor">Amount to collect, in the invoice currency's minor unit.</param>
    /// <param name="currencyAlpha">ISO 4217 alphabetic code for the invoice currency.</param>
    /// <param name="returnUrl">Validated address the payer is sent to once settled.</param>
    /// <param name="bankDebitFallback">
    /// Whether a payer paying without an account may settle by direct debit. It is part
    /// of the identity: a token minted with the fallback built in is not one the host
    /// wants honoured for a payment in this account.
    /// </param>
    public static string ForBillingRequest(
        string orderNumber,
        long amountMinor,
        string currencyAlpha,
        string returnUrl,
        bool bankDebitFallback,
        string? customerRef = null)
    {
        // Invariant culture fixes the text as "1234" and "True" whatever the host's culture is.
        // The field order is part of the key, so reordering these fields gives a retry a key that
        // no longer matches its first attempt.
        List<string> fields =
        [
            orderNumber,
            amountMinor.ToString(CultureInfo.InvariantCulture),
            currencyAlpha,
            returnUrl,
            bankDebitFallback.ToString(CultureInfo.InvariantCulture),
        ];

        // A null customerRef adds no field, so the key matches the one for the five fields alone.
        // Any non-null value, even an empty one, changes it.
        if (customerRef is not null)
        {
            fields.Add(customerRef);
        }

        // SHA-256 gives 64 hex characters, so this key is always 90 characters long, however long
        // the invoice number is.
        return $"hostpanel-{BillingRequestPrefix}-{Digest(string.Join(FieldSeparator, fields))}";
    }

    /// <param name="clientReference">Stable host account id, as text.</param>
    public static string ForCustomer(string clientReference)
    {
        // A blank id is refused so that it cannot become one key shared by every account that
        // lacks an id.
        ArgumentException.ThrowIfNullOrWhiteSpace(clientReference);
        return $"hostpanel-{CustomerPrefix}-{Digest(clientReference)}";
    }

    /// <param name="hostKey">
    /// Value carried through GoCardless's <c>reference</c> metadata — the account's
    /// GoCardless id today.
    /// </param>
    /// <remarks>
    /// The identity is the account rather than the payment: a token must survive any
    /// change to the invoice total, so two requests differing only in amount give
    /// up on the first answer lost and miss the cached reference, which is the failure
    /// retires the customer while its own payment is still in flight — minting a new
    /// one would refuse that later answer with a host fault.
    /// </remarks>
    public static string ForCharge(string hostKey)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(hostKey);
        return $"hostpanel-{ChargePrefix}-{Digest(hostKey)}";
    }

    /// <summary>
    /// For a refund created against an external collection with no invoice to derive a
    /// key from.
    /// </summary>
    /// <param name="refundId">Identifier of the refund being propagated.</param>
    public static string ForRefund(string refundId)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(refundId);
        return $"hostpanel-{RefundPrefix}-{Digest(refundId)}";
    }

    // Lower-case hex keeps the key free of commas and quoting, so it is safe to embed
    // in a comma-delimited secondary-return record.
    private static string Digest(string text) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)))
            .ToLowerInvariant();
}
