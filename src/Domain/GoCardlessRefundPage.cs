namespace Renrelia.Hostpanel.Plugins.GoCardless.Domain;

/// <summary>
/// One page of refunds against a payment.
/// </summary>
/// <param name="Refunds">Refunds on the page.</param>
/// <param name="HasMore">
/// True when GoCardless holds more beyond this page.
/// </param>
/// <remarks>
/// Unlike <see cref="GoCardlessPaymentPage"/>, which names the cursor to follow, there is
/// nothing for a caller to follow here: reading a payment's refunds is capped at a single
/// request, so a reading that is known to be partial is reported as such and left to be
/// completed the next time the charge is checked, rather than continued through.
/// </remarks>
internal sealed record GoCardlessRefundPage(
    IReadOnlyList<GoCardlessRefund> Refunds,
    bool HasMore);
