/*
 * Converts DNS records between the panel's enum-typed record and the registrar zone record, which
 * names its type as a string. Host, value, TTL and priority are copied across unchanged in both
 * directions. The two directions differ on unknown types: going out, an unlisted type throws,
 * while coming back, an unrecognised string yields null so the caller can skip it.
 */
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Registrar;
using Renrelia.Hostpanel.Plugins.NameAm.Domain;

namespace Renrelia.Hostpanel.Plugins.NameAm.Application;

/// <summary>Translation between the panel's record shape and the one the registrar's zone editor speaks.</summary>
internal static class NameAmRecordMapper
{
    /// <summary>
    /// Only the seven listed record types map to a zone type string. Any other enum value throws
    /// ArgumentOutOfRangeException before a zone record is built.
    /// </summary>
    public static NameAmZoneRecord ToZone(RegistrarDnsRecord record) => new(
        Type: record.Type switch
        {
            RegistrarDnsRecordType.A => "A",
            RegistrarDnsRecordType.Aaaa => "AAAA",
            RegistrarDnsRecordType.CName => "CNAME",
            RegistrarDnsRecordType.Mx => "MX",
            RegistrarDnsRecordType.Txt => "TXT",
            RegistrarDnsRecordType.Ns => "NS",
            RegistrarDnsRecordType.Srv => "SRV",
            _ => throw new ArgumentOutOfRangeException(nameof(record), record.Type, "The record type is not known."),
        },
        Host: record.Host,
        Value: record.Value,
        Ttl: record.Ttl,
        Priority: record.Priority);

    /// <summary>Null for a type the panel has no counterpart for; nothing is invented to stand in for it.</summary>
    public static RegistrarDnsRecord? ToRegistrar(NameAmZoneRecord record)
    {
        // Upper-casing first means "cname" or "Cname" from the provider both map to CName. An
        // unlisted type such as "CAA" yields null.
        RegistrarDnsRecordType? type = record.Type.ToUpperInvariant() switch
        {
            "A" => RegistrarDnsRecordType.A,
            "AAAA" => RegistrarDnsRecordType.Aaaa,
            "CNAME" => RegistrarDnsRecordType.CName,
            "MX" => RegistrarDnsRecordType.Mx,
            "TXT" => RegistrarDnsRecordType.Txt,
            "NS" => RegistrarDnsRecordType.Ns,
            "SRV" => RegistrarDnsRecordType.Srv,
            _ => null,
        };

        // The registrar record is built with a null Id, since the zone record carries none.
        return type is { } known
            ? new RegistrarDnsRecord(Id: null, known, record.Host, record.Value, record.Ttl, record.Priority)
            : null;
    }
}
