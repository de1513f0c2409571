namespace Renrelia.Hostpanel.Plugins.GoCardless.Domain;

/// <summary>
/// How payment descriptions are fitted to what GoCardless will carry.
/// </summary>
internal static class GoCardlessDescriptions
{
    /// <summary>
    /// The most characters GoCardless allows a payment description.
    /// </summary>
    public const int MaxLength = 100;

    /// <summary>
    /// Fits a description to the allowed length, without ever cutting a character in half.
    /// </summary>
    public static string Fit(string description) =>
        description.Length <= MaxLength ? description : description[..EndOfLastCharacter(description)];

    /// <summary>
    /// Say a 101-character text has a surrogate pair at indexes 99 and 100. Index 99 is a high
    /// surrogate, so the cut falls at 99 and the whole pair is dropped.
    /// </summary>
    private static int EndOfLastCharacter(string description)
    {
        // Cutting between the two halves of a character leaves an unpaired
        // surrogate that fails to encode, losing the description entirely.
        return char.IsHighSurrogate(description[MaxLength - 1]) ? MaxLength - 1 : MaxLength;
    }
}
