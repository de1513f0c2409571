namespace Renrelia.Hostpanel.Plugins.GoCardless.Domain.Enums;

/// What happened, for the resources this plugin watches. An action this plugin
/// does not know is `Unknown`.
internal enum GoCardlessEventAction
{
    /// <summary>
    /// Starts at 1, so zero never passes for a known action.
    /// </summary>
    Unknown = 1,
    Fulfilled = 2,
    Cancelled = 3,
    Failed = 4,
    ChargedBack = 5
}
