namespace Renrelia.Hostpanel.Plugins.NameAm.Domain;

/// <summary>
/// A name.am domain's full DNS zone — the authoritative answer of
/// <c>zone-view</c>. name.am has no format-preserving record update, so
/// keeping a record is expressed by reconstructing the whole zone and
/// submitting every line through <c>zone-save</c>.
/// </summary>
/// <param name="Records">
/// Every record in the zone. Empty for a freshly onboarded domain.
/// </param>
public sealed record NameAmZone(IReadOnlyList<NameAmZoneRecord> Records)
{
    /// <summary>
    /// Whether the zone already carries a record the client asked for —
    /// the same type, host and target, ignoring TTL.
    /// </summary>
    public bool Contains(NameAmZoneRecord record) => Records.Any(
        candidate => candidate.IsSameRecord(record));

    /// <summary>
    /// Whether the zone already carries the record exactly — the same
    /// type, host, target, TTL and priority. A record that differs only
    /// in TTL or priority must go through <see cref="Replacing"/> so the
    /// change is persisted rather than silently acknowledged.
    /// </summary>
    public bool ContainsContent(NameAmZoneRecord record) => Records.Any(
        candidate => candidate.HasSameContent(record));

    /// <summary>
    /// This zone plus one more record, at the end.
    /// </summary>
    public NameAmZone Adding(NameAmZoneRecord record) => new([.. Records, record]);

    /// <summary>
    /// This zone with the first record matching <paramref name="current"/>
    /// (type, host and target) replaced by <paramref name="updated"/>.
    /// Later duplicates of that triple are dropped.
    /// </summary>
    public NameAmZone Replacing(
        NameAmZoneRecord current,
        NameAmZoneRecord updated)
    {
        var next = new List<NameAmZoneRecord>();
        var replaced = false;
        foreach (var candidate in Records)
        {
            if (!candidate.IsSameRecord(current))
            {
                next.Add(candidate);
                continue;
            }

            // Only the first match becomes updated, in its original position; later matches fall
            // through and are dropped. Example: [A x, B, A x] replacing A x with A' gives [A', B].
            if (!replaced)
            {
                next.Add(updated);
                replaced = true;
            }
        }

        // When nothing matches current, the result holds the same records and updated is never
        // added.
        return new NameAmZone(next);
    }

    /// <summary>
    /// This zone with every record matching <paramref name="record"/>
    /// (type, host and target) removed. Removing the last record empties
    /// the zone, which name.am treats as deleting it — the caller is
    /// expected to reject that before it happens.
    /// </summary>
    public NameAmZone Removing(NameAmZoneRecord record)
    {
        // Matching ignores case in type and host but not in the target, so a record whose target
        // differs only by case survives.
        return new NameAmZone([.. Records.Where(candidate => !candidate.IsSameRecord(record))]);
    }
}
