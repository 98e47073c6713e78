namespace Renrelia.Hostpanel.Plugins.NameAm.Infrastructure.Configuration;

/// <summary>
/// Transport limits named rather than scattered as magic numbers: the list-pagination cap and the
/// 30-second external bound.
/// </summary>
internal static class NameAmLimits
{
    /// <summary>30 s, the 30-second external bound.</summary>
    public static readonly TimeSpan ResponseDeadline = TimeSpan.FromSeconds(30);

    /// <summary>8 MiB. A single DNS record is bounded by 253 + 5 + 65,535 characters; eight MiB is generous headroom.</summary>
    public const int MaxResponseBytes = 8 * 1024 * 1024;

    /// <summary>The cap on the pages fetched for one listing.</summary>
    public const int MaxListPages = 500;
}
