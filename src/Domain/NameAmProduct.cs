using Renrelia.Hostpanel.Plugins.NameAm.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.NameAm.Domain;

/// <summary>The prices Name.am gives for one TLD, from the service pricing list of the account.</summary>
/// <param name="Tld">The TLD, without the dot.</param>
/// <param name="Plans">The prices, one for each purchase and term.</param>
public sealed record NameAmProduct(string Tld, IReadOnlyList<NameAmPlanPrice> Plans)
{
    /// <summary>
    ///     Normalises a TLD to lower case without a leading dot, so that ".COM" and "com" compare the same.
    /// </summary>
    /// <param name="raw">The TLD as it was given.</param>
    /// <returns>The TLD normalised, or <c>null</c> when it is empty.</returns>
    public static string? NormalizeTld(string? raw)
    {
        // Trims spaces, then leading dots, then lowers case, so " ..COM " becomes "com" and "."
        // becomes empty and so null.
        var normalized = raw?.Trim().TrimStart('.').ToLowerInvariant();
        return string.IsNullOrEmpty(normalized) ? null : normalized;
    }

    /// <summary>
    ///     Gives the prices as one TLD costs under each purchase. A term the list states twice, under different prices,
    ///     is no single price and is left out, so the marketplace quotes it from its own sources.
    /// </summary>
    /// <returns>The prices of the TLD, or <c>null</c> when the account lists no price for it.</returns>
    public NameAmTldPrices? ToPrices()
    {
        var register = Collect(NameAmPurchaseKind.Registration);
        var transfer = Collect(NameAmPurchaseKind.Transfer);
        var renewal = Collect(NameAmPurchaseKind.Renewal);

        return register.Count is 0 && transfer.Count is 0 && renewal.Count is 0
            ? null
            : new NameAmTldPrices(Tld, register, transfer, renewal);
    }

    /// <summary>
    /// Keeps one price for each number of years, taking only the plans of the given purchase.
    /// </summary>
    private Dictionary<int, decimal> Collect(NameAmPurchaseKind kind)
    {
        var amounts = new Dictionary<int, decimal>();
        var conflicting = new HashSet<int>();

        foreach (var plan in Plans.Where(candidate => candidate.Kind == kind))
        {
            // The first price for a term is kept, and a repeat at the same price changes nothing;
            // only a different price marks the term as conflicting.
            if (amounts.TryAdd(plan.Years, plan.Price) || amounts[plan.Years] == plan.Price)
            {
                continue;
            }

            conflicting.Add(plan.Years);
        }

        // Terms are removed after the loop, because removing them inside it would let a later
        // listing add the term again. For example, one year at 5000 and at 6000 leaves no one-year
        // price.
        foreach (var years in conflicting)
        {
            amounts.Remove(years);
        }

        return amounts;
    }
}
