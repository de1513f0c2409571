namespace Renrelia.Hostpanel.Plugins.GoCardless.Domain.Enums;

/// Which GoCardless environment a request targets.
internal enum GoCardlessMode
{
    /// <summary>
    /// No member is zero, so an unset mode matches neither environment.
    /// </summary>
    Sandbox = 1,
    Live = 2
}
