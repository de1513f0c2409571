using System.Text.RegularExpressions;

namespace Renrelia.Hostpanel.Plugins.GoCardless.Domain;

/// <summary>
/// What a previous session recorded about its payer, given back so GoCardless does not
/// ask for it again.
/// </summary>
/// <param name="Email">Payer's email address, when one is known.</param>
/// <param name="Language">Language GoCardless pages are rendered in.</param>
/// <param name="GivenName">Payer's first name, when GoCardless asked for it.</param>
/// <param name="FamilyName">Payer's surname, when GoCardless asked for it.</param>
/// <param name="CountryCode">
/// Payer's two-letter ISO 3166-1 alpha-2 country code, when GoCardless asked for it.
/// </param>
/// <param name="PhoneNumber">
/// Payer's phone number in E.164 format, when GoCardless asked for it.
/// </param>
internal sealed record GoCardlessPrefill(
    string? Email,
    string Language,
    string? GivenName = null,
    string? FamilyName = null,
    string? CountryCode = null,
    string? PhoneNumber = null)
{
    /// <summary>
    /// A previous session with nothing recorded about its payer, so nothing is forwarded.
    /// </summary>
    public static GoCardlessPrefill None { get; } = new(null, null!);

    /// <summary>
    /// True when a previous session recorded something about its payer.
    /// </summary>
    public bool HasCustomerDetails =>
        Email is not null || GivenName is not null || FamilyName is not null
            || CountryCode is not null || PhoneNumber is not null;

    /// <summary>
    /// Reads what a previous session recorded, keeping only what GoCardless will accept.
    /// </summary>
    /// <param name="email">Payer's email address.</param>
    /// <param name="language">Language the previous session asked for.</param>
    /// <param name="payerName">
    /// The account's joined display name. Every whitespace-separated word but the last
    /// becomes the first name and the last the surname; a single word is the first name
    /// alone, and an empty name is nothing.
    /// </param>
    /// <param name="phone">
    /// The account's stored phone number. Spaces, brackets, dots and dashes are dropped;
    /// what remains must be an optional plus followed by six to fifteen digits, or it is
    /// left for the hosted pages to ask about.
    /// </param>
    /// <param name="country">
    /// The account's stored country. Only an exact two-letter alpha-2 code survives;
    /// anything else — a freeform country name, a three-letter code, nothing at all —
    /// could not inform a token that names one member of GoCardless's own list, so it
    /// is simply not sent rather than rejected for looking wrong.
    /// </param>
    public static GoCardlessPrefill From(
        string? email,
        string language,
        string? payerName = null,
        string? phone = null,
        string? country = null)
    {
        // A blank or whitespace-only email becomes null rather than an empty string, so it does
        // not count towards HasCustomerDetails.
        string? cleanEmail = string.IsNullOrWhiteSpace(email) ? null : email.Trim();
        (string? givenName, string? familyName) = SplitName(payerName);
        return new GoCardlessPrefill(
            Email: cleanEmail,
            Language: GoCardlessLanguages.Accept(language),
            GivenName: givenName,
            FamilyName: familyName,
            CountryCode: CleanCountry(country),
            PhoneNumber: CleanPhone(phone));
    }

    private static (string? GivenName, string? FamilyName) SplitName(string? payerName)
    {
        // A null separator splits on any whitespace, and RemoveEmptyEntries collapses runs of it,
        // so "  Ana  Maria Lopez " gives ["Ana", "Maria", "Lopez"].
        string[]? words = payerName?.Split(
            (char[]?)null, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // A null name, or one that is only whitespace, yields no words and so sends neither part.
        if (words is null || words.Length == 0)
        {
            return (null, null);
        }

        if (words.Length == 1)
        {
            return (words[0], null);
        }

        // All words but the last are rejoined with single spaces, so the example above gives
        // GivenName "Ana Maria" and FamilyName "Lopez".
        return (string.Join(' ', words[..^1]), words[^1]);
    }

    private static string? CleanCountry(string? country)
    {
        // Upper-casing first lets "gb" through as "GB", while " gbr" or "UK " with an extra letter
        // still fails the length check.
        string? cleaned = country?.Trim().ToUpperInvariant();
        // IsAsciiLetterUpper also turns away non-ASCII letters that upper-case to a single
        // character, so only A to Z survive.
        return cleaned is { Length: 2 } && cleaned.All(char.IsAsciiLetterUpper)
            ? cleaned
            : null;
    }

    // GoCardless wants a phone number in E.164 format, and its own rule is stated against
    // the digits: at most fifteen, at least six.
    private const int MaxPhoneDigits = 15;
    private const int MinPhoneDigits = 6;

    /// <summary>
    /// Only whitespace, brackets, dots and dashes are stripped; a plus anywhere but the front is
    /// kept and then fails the shape check.
    /// </summary>
    private static readonly Regex PhoneSeparators = new(@"[\s().\-]", RegexOptions.Compiled);
    /// <summary>
    /// The tripled braces in the interpolated pattern leave a literal {6,15} quantifier. [0-9] is
    /// used because \d would also match non-ASCII digits.
    /// </summary>
    private static readonly Regex PhoneShape = new(
        $@"^\+?[0-9]{{{MinPhoneDigits},{MaxPhoneDigits}}}$", RegexOptions.Compiled);

    private static string? CleanPhone(string? phone)
    {
        if (string.IsNullOrWhiteSpace(phone))
        {
            return null;
        }

        // "+1 (555) 010-9999" becomes "+15550109999", which has eleven digits and matches.
        string cleaned = PhoneSeparators.Replace(phone.Trim(), string.Empty);
        return PhoneShape.IsMatch(cleaned) ? cleaned : null;
    }
}
