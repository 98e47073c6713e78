namespace Renrelia.Hostpanel.Plugins.NameAm.Domain;

/// <summary>A single page of the domain list, with whether more pages follow (the API exposes no total count).</summary>
/// <param name="Domains">The page's domains.</param>
/// <param name="HasNext">Whether another page exists past this one.</param>
public sealed record NameAmDomainPage(IReadOnlyList<NameAmListedDomain> Domains, bool HasNext);
