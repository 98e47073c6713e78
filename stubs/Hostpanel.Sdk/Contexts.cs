// Stands in for the hosting panel's SDK, which no registry serves.
namespace Hostpanel.Sdk.Plugins.Registrar;

public sealed record RegistrarAvailabilityContext(RegistrarConnection Connection, string DomainName);

public sealed record RegistrarRegisterContext(
    RegistrarConnection Connection,
    string DomainName,
    int Years,
    RegistrarContact Contact,
    RegistrarRoleContacts RoleContacts,
    IReadOnlyList<string> Nameservers,
    bool WhoisPrivacy,
    IReadOnlyDictionary<string, string> ExtendedAttributes);

public sealed record RegistrarTransferContext(
    RegistrarConnection Connection,
    string DomainName,
    string? EppCode,
    bool WhoisPrivacy,
    IReadOnlyDictionary<string, string> ExtendedAttributes,
    RegistrarContact Contact,
    RegistrarRoleContacts RoleContacts);

public sealed record RegistrarRenewContext(
    RegistrarConnection Connection,
    RegistrarDomain Domain,
    int Years,
    DateTimeOffset? CurrentExpiresAt);

public sealed record RegistrarDomainContext(RegistrarConnection Connection, RegistrarDomain Domain);

public sealed record RegistrarNameserversContext(
    RegistrarConnection Connection,
    RegistrarDomain Domain,
    IReadOnlyList<string> Nameservers);

public sealed record RegistrarFlagContext(RegistrarConnection Connection, RegistrarDomain Domain, bool Enabled);

public sealed record RegistrarContactContext(
    RegistrarConnection Connection,
    RegistrarDomain Domain,
    RegistrarContact Contact,
    RegistrarRoleContacts RoleContacts,
    IReadOnlyDictionary<string, string> ExtendedAttributes);

public sealed record RegistrarDnssecContext(
    RegistrarConnection Connection,
    RegistrarDomain Domain,
    IReadOnlyList<RegistrarDsRecord> Records);

public sealed record RegistrarDnsRecordContext(
    RegistrarConnection Connection,
    RegistrarDomain Domain,
    RegistrarDnsRecord Record);

public sealed record RegistrarDnsRecordUpdateContext(
    RegistrarConnection Connection,
    RegistrarDomain Domain,
    RegistrarDnsRecord Current,
    RegistrarDnsRecord Updated);

public sealed record RegistrarDnsRecordRemovalContext(
    RegistrarConnection Connection,
    RegistrarDomain Domain,
    RegistrarDnsRecord Record);

public sealed record RegistrarWhoisContext(RegistrarConnection Connection, string DomainName);

public sealed record RegistrarDomainListContext(RegistrarConnection Connection, string? Cursor);

public sealed record RegistrarPricingContext(RegistrarConnection Connection);

public sealed record RegistrarBalanceContext(RegistrarConnection Connection);

public sealed record RegistrarTestConnectionContext(RegistrarConnection Connection);
