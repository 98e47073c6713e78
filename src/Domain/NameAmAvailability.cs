namespace Renrelia.Hostpanel.Plugins.NameAm.Domain;

/// <summary>
/// Read from one <c>/check</c> row — never the envelope and never the <c>pricing</c> map.
/// </summary>
/// <param name="IsAvailable">
/// The authoritative bit. <see cref="NameAmProblemReason.Premium"/> rows carry
/// <c>is_available=true</c>; <see cref="IsPremium"/> is the flag.
/// </param>
/// <param name="IsPremium">
/// Read but discarded by the adapter, which returns an empty price list for these rows — logging the
/// publisher's reserve as the purchase price poisons price sync.
/// Paired with a non-<see cref="NameAmProblemReason.Premium"/> reason by the adapter.
/// </param>
/// <param name="IsValid">The TLD is private and purchase returns 501 <c>ZONE_DISABLED</c>.</param>
public sealed record NameAmAvailability(bool IsAvailable, bool IsPremium, bool IsValid)
{
    /// <summary>
    /// The answer for a name with no row in the response: the TLD is not a product NameAM offers
    /// (<see cref="NameAmProblemReason.NotOffered"/>) — a definite answer,
    /// <c>is_valid = true</c> with no price list, so <c>Ok(null)</c>.
    /// </summary>
    public static NameAmAvailability NotOffered { get; } = new(IsAvailable: false, IsPremium: false, IsValid: true);
}
