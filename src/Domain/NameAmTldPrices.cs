namespace Renrelia.Hostpanel.Plugins.NameAm.Domain;

/// <summary>The prices Name.am states for one TLD, by years, one set for each purchase.</summary>
/// <param name="Tld">The TLD with no dot before it.</param>
/// <param name="Register">The price of a new registration, by years.</param>
/// <param name="Transfer">The price of an incoming transfer, by years.</param>
/// <param name="Renew">The price of a renewal, by years added.</param>
public sealed record NameAmTldPrices(
    string Tld,
    IReadOnlyDictionary<int, decimal> Register,
    IReadOnlyDictionary<int, decimal> Transfer,
    IReadOnlyDictionary<int, decimal> Renew)
{
    /// <summary>The currency of every price of the services pricing list of the account.</summary>
    public const string Currency = "AMD";
}
