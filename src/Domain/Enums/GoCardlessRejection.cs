namespace Renrelia.Hostpanel.Plugins.GoCardless.Domain.Enums;

/// Why some GoCardless state cannot be accepted.
internal enum GoCardlessRejection
{
    /// The hosted page returned somewhere else.
    ForeignHostedPage = 1,

    /// The refund has not happened.
    RefundNotDone = 2
}
