namespace Renrelia.Hostpanel.Plugins.GoCardless.Domain;

/// <summary>
/// A customer as created on GoCardless's side.
/// </summary>
/// <param name="Id">The customer's ID on GoCardless.</param>
/// <param name="DefaultMandateId">The mandate attached to the customer, when billing setup created one.</param>
internal sealed record GoCardlessCustomer(string Id, string? DefaultMandateId);
