namespace Renrelia.Hostpanel.Plugins.GoCardless.Domain;

/// <summary>
/// GoCardless amounts travel as whole minor units in a 32-bit integer, so
/// anything outside that range is refused before it becomes a bad request.
/// </summary>
internal static class GoCardlessAmounts
{
    /// <summary>
    /// The largest amount, in minor units, GoCardless will accept.
    /// </summary>
    public const long MaxMinor = int.MaxValue;

    /// <summary>
    /// Turns a caller's amount into the wire value.
    /// </summary>
    public static int ToWire(long amountMinor)
    {
        // Zero and negatives are refused here, while ReadTotal lets zero through. The upper bound
        // is int.MaxValue, 2147483647.
        if (amountMinor <= 0 || amountMinor > MaxMinor)
        {
            throw new ArgumentOutOfRangeException(
                nameof(amountMinor),
                amountMinor,
                "An amount must be above zero and fit a 32-bit integer.");
        }

        // The check above ensures this cast never truncates.
        return (int)amountMinor;
    }

    /// <summary>
    /// Keeps an amount only when it is above zero and fits a 32-bit integer.
    /// </summary>
    public static long? ReadPositive(long? value) =>
        value is > 0 and <= MaxMinor ? value : null;

    /// <summary>
    /// Keeps a total only when it is not negative and fits a 32-bit integer.
    /// </summary>
    public static long? ReadTotal(long? value) =>
        value is >= 0 and <= MaxMinor ? value : null;
}
