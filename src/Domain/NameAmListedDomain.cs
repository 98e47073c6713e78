namespace Renrelia.Hostpanel.Plugins.NameAm.Domain;

/// <summary>One domain as returned by <c>Nameam::domainList()</c>: the registered name and its expiry. The API omits
/// creation, registrant, and contact details on the list and exposes no registrar-side identifier — the registered
/// name is the cross-reference key.</summary>
/// <param name="Name">The registered domain name.</param>
/// <param name="ExpiresAt">The expiry date, or <c>null</c> when the API did not report one.</param>
public sealed record NameAmListedDomain(string Name, DateTimeOffset? ExpiresAt);
