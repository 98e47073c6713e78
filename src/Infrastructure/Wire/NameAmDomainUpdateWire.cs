/*
 * Request body for a name.am domain update; every member is nullable, so any setting, contact
 * block or list can be left unset.
 */
namespace Renrelia.Hostpanel.Plugins.NameAm.Infrastructure.Wire;

internal sealed record NameAmDomainUpdateWire(
    bool? WhoIsPrivacyStatus,
    bool? TransferLock,
    bool? AutoRenew,
    IReadOnlyList<NameAmNameServerWire>? NameServers,
    IReadOnlyList<NameAmDnsRecordWire>? Records,
    NameAmContactWire? RegistrantContacts,
    NameAmContactWire? AdministrativeContacts,
    NameAmContactWire? TechnicalContacts,
    NameAmContactWire? BillingContacts,
    IReadOnlyList<NameAmDsRecordWire>? DnsSec);
