namespace Renrelia.Hostpanel.Plugins.NameAm.Infrastructure;

using System;
using System.Net;
using Renrelia.Hostpanel.Plugins.NameAm.Domain.Enums;
using Renrelia.Hostpanel.Plugins.NameAm.Infrastructure.Enums;

/// <summary>
/// Pure status interpretation for the HTTP transport. Translates a response status into a
/// transport-free class, and a retryable class into the cross-cutting degraded signal. No wire
/// types involved, and no payload-level mapping, which belongs to the domain or adapter layer.
/// </summary>
internal static class NameAmStatuses
{
    /// <summary>
    /// Numeric ranges are checked before the named codes, so any status of 500 or above, including
    /// nonstandard ones like 599, is ServerError. Unlisted codes, including 1xx and 3xx, fall to
    /// NotUnderstood; for example 418 gives NotUnderstood.
    /// </summary>
    public static NameAmStatusClass Classify(HttpStatusCode status) =>
        (int)status switch
        {
            < 300 and >= 200 => NameAmStatusClass.Success,
            >= 500 => NameAmStatusClass.ServerError,
            _ => status switch
            {
                HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden => NameAmStatusClass.AccessDenied,
                HttpStatusCode.PaymentRequired => NameAmStatusClass.PaymentRequired,
                HttpStatusCode.NotFound => NameAmStatusClass.NotFound,
                HttpStatusCode.Conflict => NameAmStatusClass.Conflict,
                HttpStatusCode.BadRequest or HttpStatusCode.UnprocessableEntity => NameAmStatusClass.Rejected,
                HttpStatusCode.TooManyRequests => NameAmStatusClass.RateLimited,
                HttpStatusCode.RequestTimeout => NameAmStatusClass.TimedOut,
                _ => NameAmStatusClass.NotUnderstood
            }
        };

    /// <summary>
    /// Only throttling, timeouts and server errors yield a degraded kind, and the other known
    /// classes give null. A class missing from this list throws instead of passing as available.
    /// </summary>
    public static NameAmUnavailableKind? UnavailableKind(NameAmStatusClass statusClass) => statusClass switch
    {
        NameAmStatusClass.RateLimited => NameAmUnavailableKind.RateLimited,
        NameAmStatusClass.TimedOut => NameAmUnavailableKind.Timeout,
        NameAmStatusClass.ServerError => NameAmUnavailableKind.ServerError,
        NameAmStatusClass.Success or NameAmStatusClass.AccessDenied or NameAmStatusClass.PaymentRequired
            or NameAmStatusClass.NotFound or NameAmStatusClass.Conflict or NameAmStatusClass.Rejected
            or NameAmStatusClass.NotUnderstood => null,
        _ => throw new ArgumentOutOfRangeException(nameof(statusClass), statusClass, "The class is not known.")
    };
}
