using Renrelia.Hostpanel.Plugins.GoCardless.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Domain;

/// <summary>
/// A GoCardless refund, normalised for Hostpanel's sync path.
/// </summary>
/// <remarks>
/// A refund still unconfirmed when the sync asks is told apart from one that has landed,
/// since only the latter is posted as money returned — the same split
/// <see cref="GoCardlessPayment"/> makes between an unsettled charge and a settled one.
/// A GoCardless refund carries no per-payment id, so there is nothing more exact to key
/// a reading by than the refund's own id.
/// </remarks>
/// <param name="Id">GoCardless refund id.</param>
/// <param name="Status">
/// GoCardless refund status, e.g. <c>pending_submission</c>, <c>submitted</c>,
/// <c>paid</c>.
/// </param>
/// <param name="HostRefundId">
/// Hostpanel's own <c>Refund.Id</c>, read back from the metadata a refund was created
/// with. <c>null</c> when the reading was not one this host created, which sync import
/// is the only thing this package does with.
/// </param>
internal sealed record GoCardlessRefund(
    string Id,
    string Status,
    string? HostRefundId);
