namespace Renrelia.Hostpanel.Plugins.NameAm.Infrastructure.Wire;

/// <summary>A wire domain-availability check: one fully-qualified name split into TLD and domain part.</summary>
internal sealed record NameAmDomainCheckWire(string Tld, string Domain);
