using Renrelia.Hostpanel.Plugins.GoCardless.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Domain;

/// <summary>
/// A GoCardless payment, normalised to the fields Hostpanel acts on.
/// </summary>
/// <remarks>
/// A payment attempt can end in charged-back status without ever having been
/// confirmed; checking the status alone would credit money the account never kept.
/// <see cref="IGoCardlessClient.FindPaymentByIdentityAsync"/> reads the amount as well,
/// and only a confirmed, unretained payment for the exact amount becomes a charge.
///
/// <see cref="ChargeKey"/> names the persisted <c>LocalPayment</c> row the payment
/// claims; the client fills it in when the claim is authentic. <see cref="MandateId"/>
/// names the payer's recorded direct debit the charge settled against.
/// </remarks>
/// <param name="Id">GoCardless payment id.</param>
/// <param name="Status">
/// GoCardless payment status, e.g. <c>pending_submission</c>, <c>submitted</c>,
/// <c>confirmed</c>, <c>failed</c>.
/// </param>
/// <param name="Amount">Amount charged, in the payment's minor-unit currency.</param>
/// <param name="AmountRefunded">
/// Amount already refunded. GoCardless reports it as zero until a refund lands, so
/// material that kept the last known figure would overstate what the payer has back.
/// </param>
/// <param name="CurrencyCode">ISO 4217 alphabetic code. <c>null</c> when unreported.</param>
/// <param name="ChargeKey">
/// <c>LocalPayment</c> row the authentic claim named. <c>null</c> otherwise.
/// </param>
/// <param name="MandateId">
/// The mandate the payment was collected against. <c>null</c> otherwise.
/// </param>
internal sealed record GoCardlessPayment(
    string Id,
    string Status,
    long? Amount,
    long? AmountRefunded,
    string CurrencyCode,
    string? ChargeKey = null,
    string? MandateId = null)
{
    /// <summary>
    /// True when this is the payment that was asked about.
    /// </summary>
    /// <param name="requestedId">Payment id the adapter asked about.</param>
    /// <returns><c>true</c> when the identifiers match <c>Ordinal</c>.</returns>
    /// <remarks>
    /// GoCardless rejects a malformed id before it answers, so the filter never trusts
    /// the answer about which payment it is for: one that names another is a fault
    /// between this host and GoCardless rather than a payment it may be asked to charge.
    /// </remarks>
    public bool IsFor(string requestedId) =>
        string.Equals(Id, requestedId, StringComparison.Ordinal);
}
