// Stands in for the hosting panel's SDK, which no registry serves.
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.Registrar;

/// <summary>The registrar record the panel holds for an account.</summary>
public sealed record RegistrarConnection(
    string? AccountName,
    string? ApiKey,
    string? ApiUrl,
    string? Environment,
    bool SandboxMode);

/// <summary>A domain the panel knows, by its own id and its name.</summary>
public sealed record RegistrarDomain(string Id, string Name);

/// <summary>A contact of a domain.</summary>
public sealed record RegistrarContact(
    string FirstName,
    string LastName,
    string? Organization,
    string Email,
    string Phone,
    string Address1,
    string? Address2,
    string City,
    string State,
    string PostalCode,
    string Country);

/// <summary>The contacts of the other roles; a role left null takes the contact given for it.</summary>
public sealed record RegistrarRoleContacts(
    RegistrarContact? Admin,
    RegistrarContact? Technical,
    RegistrarContact? Billing)
{
    public static RegistrarRoleContacts None { get; } = new(null, null, null);

    public RegistrarContact AdminOr(RegistrarContact fallback) => Admin ?? fallback;

    public RegistrarContact TechnicalOr(RegistrarContact fallback) => Technical ?? fallback;

    public RegistrarContact BillingOr(RegistrarContact fallback) => Billing ?? fallback;
}

public sealed record RegistrarAvailability(bool IsAvailable)
{
    public RegistrarAvailabilityReason? Reason { get; init; }
}

public sealed record RegistrarOrder(string Name, DateTimeOffset? ExpiresAt, bool IsPending);

public sealed record RegistrarEppCode(string Code);

public sealed record RegistrarDnsRecord(
    string? Id,
    RegistrarDnsRecordType Type,
    string Host,
    string Value,
    int Ttl,
    int? Priority);

public sealed record RegistrarDsRecord(int KeyTag, int Algorithm, int DigestType, string Digest);

public sealed record RegistrarTldPricing(
    string Tld,
    string Currency,
    IReadOnlyDictionary<int, decimal> Register,
    IReadOnlyDictionary<int, decimal> Transfer,
    IReadOnlyDictionary<int, decimal> Renew);

public sealed record RegistrarListedDomain(RegistrarDomain Domain, DateTimeOffset? ExpiresAt);

public sealed record RegistrarDomainPage(IReadOnlyList<RegistrarListedDomain> Domains, string? NextCursor);

public sealed record RegistrarBalance(string Currency, decimal Amount);

public sealed record RegistrarWhois(
    string Registrar,
    string Registrant,
    DateTimeOffset RegisteredAt,
    DateTimeOffset ExpiresAt);
