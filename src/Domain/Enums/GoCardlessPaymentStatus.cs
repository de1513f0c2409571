/*
 * Lists GoCardless payment statuses, numbered from 1 so that a default zero value matches none of
 * them.
 */
namespace Renrelia.Hostpanel.Plugins.GoCardless.Domain.Enums;

/// GoCardless's own payment statuses.
internal enum GoCardlessPaymentStatus
{
    Unknown = 1,
    PendingCustomerApproval = 2,
    PendingSubmission = 3,
    Submitted = 4,
    Confirmed = 5,
    PaidOut = 6,
    Cancelled = 7,
    CustomerApprovalDenied = 8,
    Failed = 9,
    ChargedBack = 10
}
