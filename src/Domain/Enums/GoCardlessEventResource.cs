namespace Renrelia.Hostpanel.Plugins.GoCardless.Domain.Enums;

/// The resources an event can be about, as far as this plugin is concerned.
internal enum GoCardlessEventResource
{
    /// <summary>
    /// Starts at 1, so zero never passes for a known resource.
    /// </summary>
    Unknown = 1,
    BillingRequests = 2,
    Payments = 3
}
