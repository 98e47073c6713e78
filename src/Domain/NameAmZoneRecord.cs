namespace Renrelia.Hostpanel.Plugins.NameAm.Domain;

/// <summary>
/// One line of a name.am zone: the <c>host</c>, <c>type</c> and
/// <c>target</c> components of a zone entry, with its TTL and priority.
/// </summary>
/// <param name="Type">The record type, e.g. <c>A</c> or <c>CNAME</c>.</param>
/// <param name="Host">
/// The name the record is published under, relative to the zone
/// (<c>@</c> for the zone apex).
/// </param>
/// <param name="Value">The record's target — an address, name or text.</param>
/// <param name="Ttl">The cache lifetime, in seconds.</param>
/// <param name="Priority">
/// The record's priority, for the record types that carry one (<c>MX</c>,
/// <c>SRV</c>) — <c>null</c> for every other record type.
/// </param>
public sealed record NameAmZoneRecord(
    string Type,
    string Host,
    string Value,
    int Ttl,
    int? Priority)
{
    /// <summary>
    /// The cache lifetime an edit request gets when it names none, in
    /// seconds.
    /// </summary>
    public const int DefaultTtl = 1800;

    /// <summary>
    /// The wire host for a record published at the zone apex.
    /// </summary>
    public const string ApexHost = "@";

    /// <summary>
    /// Whether <paramref name="other"/> describes the same logical record
    /// — type, host and target — regardless of TTL, so a record can be
    /// found in a zone before its TTL changes.
    /// </summary>
    public bool IsSameRecord(NameAmZoneRecord other) =>
        string.Equals(Type, other.Type, StringComparison.OrdinalIgnoreCase)
        && string.Equals(Host, other.Host, StringComparison.OrdinalIgnoreCase)
        && string.Equals(Value, other.Value, StringComparison.Ordinal);

    /// <summary>
    /// Whether <paramref name="other"/> is the same record with the same
    /// TTL and priority — the whole stored line, not just the identity
    /// triple <see cref="IsSameRecord"/> compares.
    /// </summary>
    public bool HasSameContent(NameAmZoneRecord other) =>
        IsSameRecord(other)
        && Ttl == other.Ttl
        && Priority == other.Priority;
}
