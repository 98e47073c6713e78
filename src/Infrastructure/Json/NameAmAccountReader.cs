using System.Text.Json;
using Renrelia.Hostpanel.Plugins.NameAm.Domain;

namespace Renrelia.Hostpanel.Plugins.NameAm.Infrastructure.Json;

/// <summary>
///     Reads Name.am’s account top-level envelope.
/// </summary>
/// <remarks>
///     Shared by the live connection proof and manual-credit check so both
///     derive the balance from the same authenticated response shape.
/// </remarks>
internal static class NameAmAccountReader
{
    private const int CurrencyCodeLength = 3;

    /// <summary>
    ///     Returns the balance only when Name.am’s account payload supplies a
    ///     non-negative amount and ISO-shaped currency.
    /// </summary>
    /// <param name="root">Successful Name.am JSON body.</param>
    public static NameAmBalance? ReadBalance(JsonElement root)
    {
        // The balance must be a JSON number that fits a decimal. A numeric string or a negative
        // amount yields no balance.
        if (root.ValueKind != JsonValueKind.Object ||
            !root.TryGetProperty(NameAmMembers.Balance, out var amount) ||
            amount.ValueKind != JsonValueKind.Number ||
            !amount.TryGetDecimal(out var balance) ||
            balance < 0)
        {
            return null;
        }

        var currency = NameAmJson.ReadString(root, NameAmMembers.Currency)?.Trim();
        // After trimming, the currency must be exactly three ASCII letters. For example, " usd "
        // is accepted and becomes "USD", while "US$" or "EURO" yields no balance.
        if (currency is not { Length: CurrencyCodeLength } ||
            !currency.All(char.IsAsciiLetter))
        {
            return null;
        }

        return new NameAmBalance(currency.ToUpperInvariant(), balance);
    }
}
