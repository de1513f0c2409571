/*
 * Lists the mandate statuses GoCardless reports; numbering starts at 1, so a default zero value
 * names no status at all.
 */
namespace Renrelia.Hostpanel.Plugins.GoCardless.Domain.Enums;

/// GoCardless's own mandate statuses.
internal enum GoCardlessMandateStatus
{
    Unknown = 1,
    PendingCustomerApproval = 2,
    PendingSubmission = 3,
    Submitted = 4,
    Active = 5,
    SuspendedByPayer = 6,
    Failed = 7,
    Cancelled = 8,
    Expired = 9,
    Consumed = 10,
    Blocked = 11,
    Transferred = 12,
    ReinstatementInProgress = 13
}
