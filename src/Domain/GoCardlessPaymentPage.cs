namespace Renrelia.Hostpanel.Plugins.GoCardless.Domain;

/// <summary>
/// One page of payments the adapter asked about.
/// </summary>
/// <param name="Payments">Payments on the page.</param>
/// <param name="After">
/// Cursor for the following page, <c>null</c> when this was the last.
/// </param>
/// <remarks>
/// The adapter asks for one payment by id, so it never needs to read further. The
/// cursor is carried even so: a nameless page must be told apart from the last one,
/// and assuming the reading is complete inside a client is what let the older
/// filter trust an account it had not heard from.
/// </remarks>
internal sealed record GoCardlessPaymentPage(
    IReadOnlyList<GoCardlessPayment> Payments,
    string? After);
