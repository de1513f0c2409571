namespace Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure.Dtos;

using System.Text.Json.Serialization;
using global::Hostpanel.Sdk.Plugins.Payment;
using Renrelia.Hostpanel.Plugins.GoCardless.Domain;

/// <summary>Top-level wrapper for POST /billing_requests.</summary>
internal sealed record GoCardlessCreateBillingRequestWire(
    [property: JsonPropertyName(GoCardlessMembers.BillingRequests)] GoCardlessNewBillingRequestWire BillingRequests)
{
    /// <summary>
    /// Builds the request for one payment instruction. When the payment method is to be saved, a
    /// mandate_request for the customer is sent along with the payment_request.
    /// </summary>
    public static GoCardlessCreateBillingRequestWire From(
        PaymentInstruction instruction, GoCardlessCurrency currency, bool bankDebitFallback)
    {
        // A null, empty or whitespace-only description falls back to the order number, so the
        // payment is still labelled.
        var description = string.IsNullOrWhiteSpace(instruction.Description)
            ? instruction.OrderNumber
            : instruction.Description;

        var payment = new GoCardlessPaymentRequestWire(
            GoCardlessAmounts.ToWire(instruction.AmountMinor),
            currency.Alpha,
            GoCardlessDescriptions.Fit(description));

        // The order number goes as metadata in both branches below, whether or not a mandate is
        // requested.
        var metadata = new GoCardlessOrderMetadataWire(instruction.OrderNumber);

        // Nothing is to be saved, so the billing request carries no mandate request.
        if (instruction.SavePaymentMethod is false)
        {
            // Null mandate request and null customer links keep this a plain one-off payment
            // request.
            return new GoCardlessCreateBillingRequestWire(new GoCardlessNewBillingRequestWire(
                payment, bankDebitFallback, metadata, MandateRequest: null, Links: null));
        }

        // A mandate is per customer, so the request needs the customer reference.
        if (string.IsNullOrWhiteSpace(instruction.CustomerRef))
        {
            // This check runs only after the no-save return, so one-off payments need no customer
            // reference.
            throw new ArgumentException(
                "A payment that saves the method needs the customer.", nameof(instruction));
        }

        // The mandate uses the same currency as the payment, since both take currency.Alpha.
        return new GoCardlessCreateBillingRequestWire(new GoCardlessNewBillingRequestWire(
            payment,
            bankDebitFallback,
            metadata,
            new GoCardlessMandateRequestWire(currency.Alpha),
            new GoCardlessBillingRequestCustomerLinksWire(instruction.CustomerRef)));
    }

    /// <summary>
    /// Builds the request a mandate confirmation needs: the customer with no payment, just a mandate
    /// for the cardholder to sign.
    /// </summary>
    public static GoCardlessCreateBillingRequestWire ForMandate(
        string customerId, GoCardlessCurrency currency) =>
        new(new GoCardlessNewBillingRequestWire(
            PaymentRequest: null,
            FallbackEnabled: null,
            Metadata: null,
            new GoCardlessMandateRequestWire(currency.Alpha),
            new GoCardlessBillingRequestCustomerLinksWire(customerId)));
}
