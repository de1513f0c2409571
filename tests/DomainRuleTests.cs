/*
 * Checks the plug-in's pure helper rules directly, with no gateway or HTTP involved. These helpers
 * are the request-key builder, payer prefill cleaning, description trimming, hosted-page host
 * checks, amount conversion, access-token prefixes, status-word parsing, error-code shape and
 * endpoint escaping.
 */
using Renrelia.Hostpanel.Plugins.GoCardless.Domain;
using Renrelia.Hostpanel.Plugins.GoCardless.Domain.Enums;
using Renrelia.Hostpanel.Plugins.GoCardless.Infrastructure;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Tests;

/// <summary>The plug-in's own rules under the jobs: keys, cleaning, hosts, amounts, tokens, words and paths.</summary>
public sealed class DomainRuleTests
{
    [Fact]
    public void RequestIds_AreStableForOneIdentity_AndDistinctForAnother()
    {
        // The same inputs must always give the same 90-character key, so that a retried create
        // reuses its Idempotency-Key.
        var key = GoCardlessRequestIds.ForBillingRequest("12", 3, "EUR", "https://a", true);

        Assert.Equal(key, GoCardlessRequestIds.ForBillingRequest("12", 3, "EUR", "https://a", true));
        Assert.Equal(90, key.Length);
        // "1",23 and "12",3 must differ, so the fields cannot simply be run together. An extra
        // trailing argument, even an empty one, must change the key. The same id "42" must give
        // different keys for customer, refund and charge.
        Assert.Distinct(new[]
        {
            key,
            GoCardlessRequestIds.ForBillingRequest("1", 23, "EUR", "https://a", true),
            GoCardlessRequestIds.ForBillingRequest("12", 3, "EUR", "https://a", true, ""),
            GoCardlessRequestIds.ForCustomer("42"),
            GoCardlessRequestIds.ForRefund("42"),
            GoCardlessRequestIds.ForCharge("42"),
        });
        Assert.Throws<ArgumentException>(() => GoCardlessRequestIds.ForCustomer(" "));
    }

    [Fact]
    public void Prefill_KeepsOnlyWhatGoCardlessAccepts()
    {
        // Shows the cleaning rules. Input is trimmed. The language is lower-cased and the country
        // upper-cased. The last word of the name becomes the family name and the rest the given
        // names, with the double space collapsed. The phone keeps only + and digits.
        Assert.Equal(new GoCardlessPrefill("a@example.com", "de", "Ana Maria", "Lopez", "GB", "+15550109999"),
            GoCardlessPrefill.From(" a@example.com ", " DE ", "  Ana  Maria Lopez ", "+1 (555) 010-9999", "gb"));
        // A blank email, a language with a region, a five-digit phone and a three-letter country
        // are all dropped rather than sent. A one-word name stays as the given name.
        var unusable = GoCardlessPrefill.From(" ", "en-GB", "Ana", "12345", "GBR");
        Assert.Equal(new GoCardlessPrefill(null, null!, "Ana"), unusable);
        Assert.False(GoCardlessPrefill.From(null, "en").HasCustomerDetails);
    }

    [Fact]
    public void DescriptionsFit_NeverCutsASurrogatePairInHalf()
    {
        // This is 99 characters plus one surrogate pair, 101 UTF-16 units. Cutting at 100 would
        // split the pair, so the whole pair goes and 99 remain.
        var pairAtTheCut = new string('a', 99) + "\U0001F600";

        Assert.Equal(new string('a', 99), GoCardlessDescriptions.Fit(pairAtTheCut));
        // The 100-unit limit applies when there is no pair at the cut.
        Assert.Equal(100, GoCardlessDescriptions.Fit(new string('b', 101)).Length);
    }

    /// <summary>
    /// A URL is accepted only if it uses https, the mode's own pay host in any letter case, no
    /// port, no user info, and is absolute.
    /// </summary>
    [Theory]
    [InlineData(GoCardlessMode.Sandbox, "https://pay-sandbox.gocardless.com/flow", true)]
    [InlineData(GoCardlessMode.Live, "https://PAY.gocardless.com/flow", true)]
    [InlineData(GoCardlessMode.Live, "https://pay-sandbox.gocardless.com/flow", false)]
    [InlineData(GoCardlessMode.Sandbox, "http://pay-sandbox.gocardless.com/flow", false)]
    [InlineData(GoCardlessMode.Sandbox, "https://pay-sandbox.gocardless.com:8443/flow", false)]
    [InlineData(GoCardlessMode.Sandbox, "https://user@pay-sandbox.gocardless.com/flow", false)]
    [InlineData(GoCardlessMode.Sandbox, "/flow", false)]
    internal void Hosts_AcceptOnlyTheModesOwnHostedPage(GoCardlessMode mode, string url, bool accepted)
    {
        Assert.Equal(accepted, GoCardlessHosts.IsHostedPageUrl(mode, url));
    }

    [Fact]
    public void Amounts_TravelAsPositive32BitMinorUnits()
    {
        // Amounts must be 1 through int.MaxValue. Zero and anything above 32 bits throw.
        Assert.Equal(int.MaxValue, GoCardlessAmounts.ToWire(int.MaxValue));
        Assert.Throws<ArgumentOutOfRangeException>(() => GoCardlessAmounts.ToWire(0));
        Assert.Throws<ArgumentOutOfRangeException>(() => GoCardlessAmounts.ToWire(int.MaxValue + 1L));
        // Reading is looser: a zero positive amount reads as null, a zero total reads as 0, and a
        // negative total reads as null.
        Assert.Equal((null, 0L), (GoCardlessAmounts.ReadPositive(0), GoCardlessAmounts.ReadTotal(0)));
        Assert.Null(GoCardlessAmounts.ReadTotal(-1));
    }

    /// <summary>
    /// The prefix is case-sensitive, must belong to the mode, and must be followed by at least one
    /// character.
    /// </summary>
    [Theory]
    [InlineData(GoCardlessMode.Live, "live_abc", true)]
    [InlineData(GoCardlessMode.Live, "live_", false)]
    [InlineData(GoCardlessMode.Live, "Live_abc", false)]
    [InlineData(GoCardlessMode.Sandbox, "live_abc", false)]
    internal void AccessTokens_MatchOnlyTheirModesPrefix(GoCardlessMode mode, string token, bool matches)
    {
        Assert.Equal(matches, GoCardlessAccessTokens.Matches(mode, token));
    }

    [Fact]
    public void StatusWords_ReadOnlyExactKnownWords()
    {
        Assert.Equal(GoCardlessPaymentStatus.PaidOut, GoCardlessStatusWords.Parse("paid_out", GoCardlessPaymentStatus.Unknown));
        // Parsing is case-sensitive. Wrong case or null falls back to the value passed in.
        Assert.Equal(GoCardlessPaymentStatus.Unknown, GoCardlessStatusWords.Parse("Paid_Out", GoCardlessPaymentStatus.Unknown));
        Assert.Equal(GoCardlessRefundStatus.Unknown, GoCardlessStatusWords.Parse(null, GoCardlessRefundStatus.Unknown));
        // Transferred and reinstatement-in-progress mandates can still be charged; one suspended
        // by the payer cannot.
        Assert.True(new GoCardlessMandate("MD1", "transferred", "CU1", null).IsUsable);
        Assert.True(new GoCardlessMandate("MD1", "reinstatement_in_progress", "CU1", null).IsUsable);
        Assert.False(new GoCardlessMandate("MD1", "suspended_by_payer", "CU1", null).IsUsable);
    }

    [Fact]
    public void ErrorCodes_AcceptOnlyTheWireShape()
    {
        Assert.Equal("invalid_state", GoCardlessErrorCodes.Accept("invalid_state"));
        // Codes are rejected if they are null, empty, contain capitals or hyphens, or are 65
        // characters long.
        Assert.All(new[] { null, "", "Invalid_State", "invalid-state", new string('a', 65) },
            code => Assert.Null(GoCardlessErrorCodes.Accept(code)));
    }

    [Fact]
    public void Endpoints_EscapeIdsIntoOneSegmentOrParameter()
    {
        // Slash and question mark are escaped, so the id stays one path segment.
        Assert.Equal("/billing_requests/a%2Fb%3Fc/actions/cancel", GoCardlessEndpoints.BillingRequestCancel("a/b?c"));
        // The & and = inside the customer id are escaped, so they cannot add query parameters. A
        // list always asks for limit=500 and carries the after cursor.
        Assert.Equal("/payments?customer=c%26limit%3D1&limit=500&after=x%20y", GoCardlessEndpoints.PaymentList("c&limit=1", "x y"));
    }
}
