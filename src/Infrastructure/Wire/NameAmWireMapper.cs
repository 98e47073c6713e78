using System.Collections.Generic;
using System.Linq;
using Renrelia.Hostpanel.Plugins.NameAm.Domain;
using Renrelia.Hostpanel.Plugins.NameAm.Domain.Enums;
using Hostpanel.Sdk.Plugins.Registrar;

namespace Renrelia.Hostpanel.Plugins.NameAm.Infrastructure.Wire;

/// <summary>
///     The single shared place that maps domain purchases, domain changes and contacts onto
///     Name.am's wire DTOs.
/// </summary>
internal static class NameAmWireMapper
{
    public const string RegisterBehavior = "register";
    public const string TransferBehavior = "transfer";
    public const string RenewBehavior = "renew";

    // The Name.am item `type` values, one per purchase kind.
    private const string RegistrationItemType = "domain_registration";
    private const string TransferItemType = "domain_transfer";
    private const string RenewalItemType = "domain_renew";

    private const string CreateRecordAction = "CREATE";

    /// <summary>
    ///     Maps a plan behavior (case-insensitive) back to its purchase kind, or <c>null</c> when the
    ///     behavior is not known.
    /// </summary>
    public static NameAmPurchaseKind? KindOfBehavior(string behavior)
    {
        // This is the inverse of the behavior strings used in ToItem. Matching ignores case, so
        // "RENEW" and "renew" both give Renewal.
        if (string.Equals(behavior, RegisterBehavior, StringComparison.OrdinalIgnoreCase))
        {
            return NameAmPurchaseKind.Registration;
        }

        if (string.Equals(behavior, TransferBehavior, StringComparison.OrdinalIgnoreCase))
        {
            return NameAmPurchaseKind.Transfer;
        }

        if (string.Equals(behavior, RenewBehavior, StringComparison.OrdinalIgnoreCase))
        {
            return NameAmPurchaseKind.Renewal;
        }

        return null;
    }

    /// <summary>
    ///     Maps a purchase onto one item: the plan is encoded as `N_year_behavior`, the role
    ///     contacts fall back to the registrant, and an empty nameserver list is not sent.
    /// </summary>
    public static NameAmPurchaseItemWire ToItem(NameAmPurchase purchase)
    {
        // Every kind must map to both an item type and a behavior. A new enum member throws here
        // until it is added.
        var (itemType, behavior) = purchase.Kind switch
        {
            NameAmPurchaseKind.Registration => (RegistrationItemType, RegisterBehavior),
            NameAmPurchaseKind.Transfer => (TransferItemType, TransferBehavior),
            NameAmPurchaseKind.Renewal => (RenewalItemType, RenewBehavior),
            _ => throw new ArgumentOutOfRangeException(nameof(purchase), purchase.Kind, "The kind is not known.")
        };

        var (registrant, administrative, technical, billing) = ToRoleBlocks(purchase.Contact, purchase.Roles);
        // An empty list becomes null so no nameserver field is sent. ToUpdate differs: there an
        // empty list is still sent, and only an omitted one stays null.
        var nameServers = purchase.Nameservers.Count == 0 ? null : ToNameServers(purchase.Nameservers);

        return new NameAmPurchaseItemWire(
            purchase.Domain.Tld,
            itemType,
            purchase.Domain.Full,
            new NameAmPlanWire($"{purchase.Years}_year_{behavior}"),
            purchase.TransferCode,
            registrant,
            administrative,
            technical,
            billing,
            nameServers);
    }

    /// <summary>
    ///     Maps a domain change onto the update body; every part the change leaves out stays
    ///     <c>null</c>.
    /// </summary>
    public static NameAmDomainUpdateWire ToUpdate(NameAmDomainChange change)
    {
        var (registrant, administrative, technical, billing) = ToRoleBlocks(change.Contact, change.Roles);
        // Only null means "leave unchanged". A non-null empty list is passed through and sent as
        // an empty nameserver list.
        var nameServers = change.Nameservers is null ? null : ToNameServers(change.Nameservers);
        // Every zone record is sent with the CREATE action.
        var records = change.Zone?.Select(ToRecord).ToList();
        var dsRecords = change.DnsSec?.Select(ToDsRecord).ToList();

        return new NameAmDomainUpdateWire(
            change.WhoisPrivacy,
            change.TransferLock,
            change.AutoRenew,
            nameServers,
            records,
            registrant,
            administrative,
            technical,
            billing,
            dsRecords);
    }

    /// <summary>
    ///     Maps one contact; the full name is built from first and last name, and a missing
    ///     organization or second address line is sent as an empty string.
    /// </summary>
    public static NameAmContactWire ToContact(RegistrarContact contact) =>
        new(
            contact.FirstName,
            contact.LastName,
            (contact.FirstName + " " + contact.LastName).Trim(),
            contact.Organization ?? string.Empty,
            contact.Email,
            contact.Phone,
            contact.Address1,
            contact.Address2 ?? string.Empty,
            contact.City,
            contact.State,
            contact.PostalCode,
            contact.Country);

    /// <summary>
    ///     The registrant, admin, technical and billing blocks; a role without its own contact
    ///     takes the registrant. No registrant means no blocks at all.
    /// </summary>
    private static (NameAmContactWire? Registrant, NameAmContactWire? Administrative, NameAmContactWire? Technical,
        NameAmContactWire? Billing) ToRoleBlocks(RegistrarContact? registrant, RegistrarRoleContacts? roles)
    {
        // Without a registrant, all four blocks stay null, even when role contacts are given.
        if (registrant is null)
        {
            return (null, null, null, null);
        }

        // With no role contacts at all, each role falls back to the registrant, so all four blocks
        // describe the same contact.
        var effectiveRoles = roles ?? RegistrarRoleContacts.None;
        return (
            ToContact(registrant),
            ToContact(effectiveRoles.AdminOr(registrant)),
            ToContact(effectiveRoles.TechnicalOr(registrant)),
            ToContact(effectiveRoles.BillingOr(registrant)));
    }

    private static NameAmDsRecordWire ToDsRecord(RegistrarDsRecord record) =>
        new(true, record.KeyTag, record.Algorithm, record.DigestType, record.Digest);

    private static NameAmDnsRecordWire ToRecord(NameAmZoneRecord record) =>
        new(record.Type, record.Host, record.Value, record.Ttl, CreateRecordAction, record.Priority);

    private static List<NameAmNameServerWire> ToNameServers(IReadOnlyList<string> nameservers) =>
        nameservers.Select(static hostname => new NameAmNameServerWire(hostname)).ToList();
}
