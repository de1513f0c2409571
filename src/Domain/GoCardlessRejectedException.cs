using Renrelia.Hostpanel.Plugins.GoCardless.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Domain;

/// <summary>
/// GoCardless refused a single answer, about one payment rather than about the call.
/// </summary>
/// <param name="rejection">What GoCardless said was wrong with the answer.</param>
/// <remarks>
/// Only <see cref="IGoCardlessClient.FindPaymentByIdentityAsync"/> throws it: everywhere
/// else a refused answer is this host's own fault and is reported as one. This one is
/// specific to the payment that was asked about, so the reading is reported as not now
/// available and the charge is left to be confirmed again.
/// </remarks>
internal sealed class GoCardlessRejectedException(GoCardlessRejection rejection)
    : Exception($"GoCardless answer refused: {rejection}.")
{
    /// <summary>
    /// What GoCardless said was wrong with the answer.
    /// </summary>
    public GoCardlessRejection Rejection { get; } = rejection;
}
