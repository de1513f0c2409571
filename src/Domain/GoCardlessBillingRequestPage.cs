namespace Renrelia.Hostpanel.Plugins.GoCardless.Domain;

/// <summary>
/// A page of billing requests as GoCardless returned them.
/// </summary>
/// <param name="BillingRequests">The requests on this page.</param>
/// <param name="After">
/// The cursor for the next page, when GoCardless gave one; <c>null</c> when
/// this is the last page.
/// </param>
internal sealed record GoCardlessBillingRequestPage(
    IReadOnlyList<GoCardlessBillingRequest> BillingRequests,
    string? After);
