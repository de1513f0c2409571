namespace Renrelia.Hostpanel.Plugins.GoCardless.Domain.Enums;

/// GoCardless's own billing request statuses.
internal enum GoCardlessBillingRequestStatus
{
    /// <summary>
    /// Starts at 1, so a zero value is never a valid status.
    /// </summary>
    Unknown = 1,
    Pending = 2,
    ReadyToFulfil = 3,
    Fulfilling = 4,
    Fulfilled = 5,
    Cancelled = 6
}
