using System.Globalization;

namespace Renrelia.Hostpanel.Plugins.NameAm.Domain;

/// <summary>
/// Parses the timestamps NameAM returns as <c>YYYY-MM-DD HH:mm:ss</c> — UTC, no zone suffix, with no
/// explicit time on a purchase.
/// </summary>
public static class NameAmDate
{
    /// <summary>
    /// <c>null</c> for an absent or undated field — which is valid, not an error: an unregistered or a
    /// premium domain carries <c>null</c> <c>register_date</c> / <c>expiration_date</c>.
    /// <see cref="DateTimeStyles.AssumeUniversal"/> treats the input as UTC; it does not claim that the
    /// input is UTC, so the wire format must stand behind that reading.
    /// </summary>
    public static DateTimeOffset? Parse(string? raw)
        => DateTimeOffset.TryParse(raw, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var value)
            ? value
            : null;
}
