using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Registrar;
using Hostpanel.Sdk.Plugins.Results;
using Renrelia.Hostpanel.Plugins.NameAm.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.NameAm.Domain;
using Renrelia.Hostpanel.Plugins.NameAm.Domain.Enums;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.NameAm.Application;

/// <summary>
/// The DNS records of a domain. Name.am keeps no record on its own, so every edit reads the zone
/// from the domain list and writes it back whole.
/// </summary>
internal sealed class NameAmZoneOperations(NameAmSessionRunner runner, ILogger logger)
{
    /// <summary>The records the panel has a type for; the others are left out, not invented.</summary>
    public Task<ValueResult<IReadOnlyList<RegistrarDnsRecord>, RegistrarRefusalReason>> GetDnsRecordsAsync(
        RegistrarDomainContext context, CancellationToken ct) =>
        runner.RunOnDomainAsync(
            context.Connection, context.Domain.Name,
            async (session, name) =>
            {
                var domain = await session.FindDomainAsync(name, ct);
                if (domain is null)
                {
                    return ValueResult<IReadOnlyList<RegistrarDnsRecord>, RegistrarRefusalReason>.NotFound();
                }

                IReadOnlyList<RegistrarDnsRecord> records =
                    [.. domain.Zone.Records.Select(NameAmRecordMapper.ToRegistrar).OfType<RegistrarDnsRecord>()];
                return ValueResult<IReadOnlyList<RegistrarDnsRecord>, RegistrarRefusalReason>.Done(records);
            },
            ValueResult<IReadOnlyList<RegistrarDnsRecord>, RegistrarRefusalReason>.Refused,
            ValueResult<IReadOnlyList<RegistrarDnsRecord>, RegistrarRefusalReason>.NotFound,
            ct);

    /// <summary>
    /// Adds the record; one the zone holds exactly changes nothing, and one it holds with another
    /// TTL or priority is replaced so the change is kept.
    /// </summary>
    public Task<OperationResult<RegistrarRefusalReason>> AddDnsRecordAsync(
        RegistrarDnsRecordContext context, CancellationToken ct)
    {
        var record = ToZone(context.Record);
        return EditAsync(context.Connection, context.Domain, zone =>
            zone.ContainsContent(record) ? zone
            : zone.Contains(record) ? zone.Replacing(record, record)
            : zone.Adding(record), ct);
    }

    /// <summary>Replaces the record; one the zone lacks is not found.</summary>
    public Task<OperationResult<RegistrarRefusalReason>> UpdateDnsRecordAsync(
        RegistrarDnsRecordUpdateContext context, CancellationToken ct)
    {
        var current = ToZone(context.Current);
        var updated = ToZone(context.Updated);
        return EditAsync(context.Connection, context.Domain, zone =>
            zone.Contains(current) ? zone.Replacing(current, updated) : null, ct);
    }

    /// <summary>Removes the record; one the zone lacks is not found, and the zone's last record stays.</summary>
    public Task<OperationResult<RegistrarRefusalReason>> DeleteDnsRecordAsync(
        RegistrarDnsRecordRemovalContext context, CancellationToken ct)
    {
        var record = ToZone(context.Record);
        return EditAsync(context.Connection, context.Domain, zone =>
            zone.Contains(record) ? zone.Removing(record) : null, ct);
    }

    /// <summary>
    /// Reads the zone, lets <paramref name="edit"/> build the next one and writes it back whole.
    /// The edit hands back the zone itself when nothing changes, and null when the zone lacks the record.
    /// </summary>
    private Task<OperationResult<RegistrarRefusalReason>> EditAsync(
        RegistrarConnection connection,
        RegistrarDomain domainRef,
        Func<NameAmZone, NameAmZone?> edit,
        CancellationToken ct) =>
        runner.RunOnDomainAsync(
            connection, domainRef.Name,
            async (session, name) =>
            {
                var domain = await session.FindDomainAsync(name, ct);
                if (domain is null)
                {
                    return OperationResult<RegistrarRefusalReason>.NotFound();
                }

                var next = edit(domain.Zone);
                if (next is null)
                {
                    return OperationResult<RegistrarRefusalReason>.NotFound();
                }

                if (ReferenceEquals(next, domain.Zone))
                {
                    return OperationResult<RegistrarRefusalReason>.Done();
                }

                // Name.am takes an empty zone as deleting it.
                if (next.Records.Count == 0)
                {
                    logger.LogWarning("A record edit would empty the zone; nothing was sent.");
                    return OperationResult<RegistrarRefusalReason>.Refused(RegistrarRefusalReason.DomainInvalid);
                }

                // Writing the zone back without the records that could not be read would delete them.
                if (domain.HasUnreadableRecords)
                {
                    throw new NameAmUnexpectedReplyException(NameAmUnexpectedKind.UnreadableZone);
                }

                return NameAmOutcomes.ResultForChange(
                    await session.UpdateDomainAsync(name, NameAmDomainChange.ForZone(next), ct),
                    RegistrarRefusalReason.DomainUnavailable);
            },
            OperationResult<RegistrarRefusalReason>.Refused,
            OperationResult<RegistrarRefusalReason>.NotFound,
            ct);

    /// <summary>A record the panel gives with no host is the apex, and one with no TTL gets the default.</summary>
    private static NameAmZoneRecord ToZone(RegistrarDnsRecord record)
    {
        var zone = NameAmRecordMapper.ToZone(record);
        return zone with
        {
            Host = string.IsNullOrWhiteSpace(zone.Host) ? NameAmZoneRecord.ApexHost : zone.Host,
            Ttl = zone.Ttl > 0 ? zone.Ttl : NameAmZoneRecord.DefaultTtl,
        };
    }
}
