using Hostpanel.Sdk.Plugins.Registrar;

namespace Renrelia.Hostpanel.Plugins.NameAm.Domain;

/// <summary>The settings-mutation envelope accepted by <c>Nameam::updateDomain()</c>: only the fields that are set
/// are sent.</summary>
/// <param name="WhoisPrivacy">Whether WHOIS privacy is on, or null when unchanged.</param>
/// <param name="TransferLock">Whether the transfer lock is on, or null when unchanged.</param>
/// <param name="AutoRenew">Whether auto-renewal is on, or null when unchanged.</param>
/// <param name="Nameservers">The nameserver set, or null when unchanged.</param>
/// <param name="Zone">A whole DNS zone to overwrite, or null when unchanged.</param>
/// <param name="Contact">A replacement registrant contact, or null when unchanged.</param>
/// <param name="Roles">Replacement admin / tech / billing contacts, or null when unchanged.</param>
/// <param name="DnsSec">The full authoritative DS-record set, or null when unchanged.</param>
public sealed record NameAmDomainChange(
    bool? WhoisPrivacy = null,
    bool? TransferLock = null,
    bool? AutoRenew = null,
    IReadOnlyList<string>? Nameservers = null,
    IReadOnlyList<NameAmZoneRecord>? Zone = null,
    RegistrarContact? Contact = null,
    RegistrarRoleContacts? Roles = null,
    IReadOnlyList<RegistrarDsRecord>? DnsSec = null)
{
    /// <summary>Builds a change that only flips WHOIS privacy.</summary>
    /// <param name="enabled">Whether WHOIS privacy is enabled.</param>
    /// <returns>The prepared change.</returns>
    public static NameAmDomainChange ForWhoisPrivacy(bool enabled) => new(WhoisPrivacy: enabled);

    /// <summary>Builds a change that only flips the transfer lock.</summary>
    /// <param name="locked">Whether the transfer lock is enabled.</param>
    /// <returns>The prepared change.</returns>
    public static NameAmDomainChange ForTransferLock(bool locked) => new(TransferLock: locked);

    /// <summary>Builds a change that only flips auto-renewal.</summary>
    /// <param name="enabled">Whether auto-renewal is enabled.</param>
    /// <returns>The prepared change.</returns>
    public static NameAmDomainChange ForAutoRenew(bool enabled) => new(AutoRenew: enabled);

    /// <summary>Builds a change that replaces the nameserver set.</summary>
    /// <param name="nameservers">The nameserver hostnames.</param>
    /// <returns>The prepared change.</returns>
    public static NameAmDomainChange ForNameservers(IReadOnlyList<string> nameservers) =>
        new(Nameservers: nameservers);

    /// <summary>Builds a change that overwrites the whole DNS zone.</summary>
    /// <param name="zone">The new zone records.</param>
    /// <returns>The prepared change.</returns>
    public static NameAmDomainChange ForZone(NameAmZone zone) => new(Zone: zone.Records);

    /// <summary>Builds a change that replaces the registrant and/or the admin/tech/billing contacts.</summary>
    /// <param name="contact">The new registrant contact, or <c>null</c> to leave it unchanged.</param>
    /// <param name="roles">The new role contacts, or <c>null</c> to leave them unchanged.</param>
    /// <returns>The prepared change.</returns>
    public static NameAmDomainChange ForContact(RegistrarContact? contact, RegistrarRoleContacts? roles) =>
        new(Contact: contact, Roles: roles);

    /// <summary>Builds a change that replaces the full set of DS records.</summary>
    /// <param name="records">The full DS-record set.</param>
    /// <returns>The prepared change.</returns>
    public static NameAmDomainChange ForDnsSec(IReadOnlyList<RegistrarDsRecord> records) => new(DnsSec: records);
}
