using Hostpanel.Sdk.Plugins.Registrar;

namespace Renrelia.Hostpanel.Plugins.NameAm.Domain;

/// <summary>
/// One portfolio row from <c>/client/domains</c>, which embeds nearly a full detail read, so
/// <c>GetAllDomainsAsync</c> needs no per-domain fan-out. Adapted to the generic
/// <see cref="RegistrarDomainSummary"/> at the adapter.
/// </summary>
/// <param name="IsActive">
/// The 11-status workflow collapsed to a bit. In sync these fields carry no error signal — an inactive
/// domain is an input the backend acts on.
/// </param>
/// <param name="RegisteredAt"><c>null</c> on an unregistered or a premium domain.</param>
/// <param name="ExpiresAt">
/// <c>null</c> while a transfer is unfinished. This one is NOT the overwriting hazard: the backend
/// builds an empty DateTime and leaves <c>ExpirationUpdated = false</c> rather than writing through.
/// </param>
/// <param name="Registrant">Always present when the domain does, because the API rejects a purchase without one.</param>
public sealed record NameAmDomain(
    bool IsActive,
    DateTimeOffset? RegisteredAt,
    DateTimeOffset? ExpiresAt,
    RegistrarContact Registrant,
    NameAmZone Zone,
    bool HasUnreadableRecords,
    IReadOnlyList<RegistrarDsRecord> DnsSec,
    bool HasUnreadableDnssec);
