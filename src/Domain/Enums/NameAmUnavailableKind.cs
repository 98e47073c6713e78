namespace Renrelia.Hostpanel.Plugins.NameAm.Domain.Enums;

/// <summary>Why Name.am could not settle a call.</summary>
public enum NameAmUnavailableKind
{
    RateLimited,
    ServerError,
    Timeout,
    Unreachable,
}
