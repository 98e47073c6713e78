namespace Renrelia.Hostpanel.Plugins.NameAm.Infrastructure.Enums;

/// <summary>What an HTTP status of Name.am means, free of the transport.</summary>
internal enum NameAmStatusClass
{
    Success,
    AccessDenied,
    PaymentRequired,
    NotFound,
    Conflict,
    Rejected,
    RateLimited,
    TimedOut,
    ServerError,
    NotUnderstood,
}
