using System.Text.Json;
using Hostpanel.Sdk.Plugins.Registrar;
using Renrelia.Hostpanel.Plugins.NameAm.Application;
using Renrelia.Hostpanel.Plugins.NameAm.Domain;

namespace Renrelia.Hostpanel.Plugins.NameAm.Infrastructure.Json;

/// <summary>Reads the availability check and the pages of the domain list.</summary>
internal static class NameAmDomainReader
{
    private const string ActiveStatus = "active";

    /// <summary>The row of the check for the name; no row means the TLD is not offered.</summary>
    public static NameAmAvailability ReadAvailability(JsonElement root, string domain)
    {
        foreach (var row in NameAmJson.RequireArray(root))
        {
            if (string.Equals(NameAmJson.ReadString(row, NameAmMembers.Domain), domain, StringComparison.OrdinalIgnoreCase))
            {
                // A flag left out is not claimed: not available, not premium, and not invalid.
                return new NameAmAvailability(
                    IsAvailable: NameAmJson.ReadBool(row, NameAmMembers.Available) ?? false,
                    IsPremium: NameAmJson.ReadBool(row, NameAmMembers.Premium) ?? false,
                    IsValid: NameAmJson.ReadBool(row, NameAmMembers.Valid) ?? true);
            }
        }

        return NameAmAvailability.NotOffered;
    }

    /// <summary>The domain of that name on this page, or null when the page does not hold it.</summary>
    public static NameAmDomain? Find(JsonElement root, string domain)
    {
        foreach (var row in Docs(root))
        {
            if (string.Equals(NameAmJson.ReadString(row, NameAmMembers.Domain), domain, StringComparison.OrdinalIgnoreCase))
            {
                return ReadDomain(row);
            }
        }

        return null;
    }

    /// <summary>Whether a page follows <paramref name="page"/>: the flag when given, else the page count.</summary>
    public static bool HasNextPage(JsonElement root, int page) =>
        NameAmJson.ReadBool(root, NameAmMembers.HasNextPage)
        ?? NameAmJson.ReadInt(root, NameAmMembers.TotalPages) > page;

    /// <summary>The names and expiries of one page; a row without a name is left out.</summary>
    public static NameAmDomainPage ReadPage(JsonElement root, int page)
    {
        var domains = new List<NameAmListedDomain>();
        foreach (var row in Docs(root))
        {
            if (NameAmJson.ReadString(row, NameAmMembers.Domain) is { Length: > 0 } name)
            {
                domains.Add(new NameAmListedDomain(name, NameAmDate.Parse(NameAmJson.ReadString(row, NameAmMembers.Expiration))));
            }
        }

        return new NameAmDomainPage(domains, HasNextPage(root, page));
    }

    /// <summary>The rows of a page; a page without them is not the API.</summary>
    private static JsonElement.ArrayEnumerator Docs(JsonElement root) =>
        NameAmJson.RequireArray(root.ValueKind == JsonValueKind.Object
            && root.TryGetProperty(NameAmMembers.Docs, out var docs) ? docs : default);

    private static NameAmDomain ReadDomain(JsonElement row)
    {
        // A record or DS entry that cannot be read is not invented: it is left out and flagged.
        var records = new List<NameAmZoneRecord>();
        var unreadableRecords = false;
        foreach (var record in NameAmJson.ReadArray(row, NameAmMembers.Records))
        {
            if (NameAmJson.ReadString(record, NameAmMembers.Type) is { } type
                && NameAmJson.ReadString(record, NameAmMembers.Name) is { } host
                && NameAmJson.ReadString(record, NameAmMembers.Content) is { } content
                && NameAmJson.ReadInt(record, NameAmMembers.Ttl) is { } ttl)
            {
                records.Add(new NameAmZoneRecord(type, host, content, ttl, NameAmJson.ReadInt(record, NameAmMembers.Priority)));
            }
            else
            {
                unreadableRecords = true;
            }
        }

        var dnsSec = new List<RegistrarDsRecord>();
        var unreadableDnssec = false;
        foreach (var ds in NameAmJson.ReadArray(row, NameAmMembers.DnsSec))
        {
            if (NameAmJson.ReadInt(ds, NameAmMembers.Tag) is { } tag
                && NameAmJson.ReadInt(ds, NameAmMembers.Algorithm) is { } algorithm
                && NameAmJson.ReadInt(ds, NameAmMembers.DigestType) is { } digestType
                && NameAmJson.ReadString(ds, NameAmMembers.Digest) is { Length: > 0 } digest)
            {
                dnsSec.Add(new RegistrarDsRecord(tag, algorithm, digestType, digest));
            }
            else
            {
                unreadableDnssec = true;
            }
        }

        return new NameAmDomain(
            IsActive: string.Equals(NameAmJson.ReadString(row, NameAmMembers.Status), ActiveStatus, StringComparison.OrdinalIgnoreCase),
            RegisteredAt: NameAmDate.Parse(NameAmJson.ReadString(row, NameAmMembers.Registered)),
            ExpiresAt: NameAmDate.Parse(NameAmJson.ReadString(row, NameAmMembers.Expiration)),
            // A row without a registrant carries null here; the operations test for it.
            Registrant: ReadContact(row)!,
            Zone: new NameAmZone(records),
            HasUnreadableRecords: unreadableRecords,
            DnsSec: dnsSec,
            HasUnreadableDnssec: unreadableDnssec);
    }

    private static RegistrarContact? ReadContact(JsonElement row)
    {
        if (!row.TryGetProperty(NameAmMembers.RegistrantContacts, out var contact)
            || contact.ValueKind != JsonValueKind.Object)
        {
            return null;
        }

        string Field(string name) => NameAmJson.ReadString(contact, name) ?? string.Empty;
        return NameAmContactMapper.ToRegistrar(new NameAmContact(
            FirstName: Field(NameAmMembers.FirstName),
            LastName: Field(NameAmMembers.LastName),
            Organization: NameAmJson.ReadString(contact, NameAmMembers.Organization),
            Email: Field(NameAmMembers.Email),
            Phone: Field(NameAmMembers.Phone),
            Address1: Field(NameAmMembers.Address1),
            Address2: NameAmJson.ReadString(contact, NameAmMembers.Address2),
            City: Field(NameAmMembers.City),
            State: Field(NameAmMembers.State),
            PostalCode: Field(NameAmMembers.Zip),
            Country: Field(NameAmMembers.Country)));
    }
}
