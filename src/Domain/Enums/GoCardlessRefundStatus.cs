/*
 * Lists GoCardless refund statuses; numbering from 1 leaves a default zero unnamed.
 */
namespace Renrelia.Hostpanel.Plugins.GoCardless.Domain.Enums;

/// GoCardless's own refund statuses.
internal enum GoCardlessRefundStatus
{
    Unknown = 1,
    Created = 2,
    PendingSubmission = 3,
    Submitted = 4,
    Paid = 5,
    Cancelled = 6,
    Bounced = 7,
    FundsReturned = 8
}
