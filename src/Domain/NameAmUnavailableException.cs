using Renrelia.Hostpanel.Plugins.NameAm.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.NameAm.Domain;

/// <summary>
///     Raised when the API of Name.am cannot be reached or settled a call, as opposed to having denied it.
/// </summary>
/// <param name="kind">The kind of failure.</param>
/// <param name="status">The HTTP status of the answer, when there was one.</param>
public sealed class NameAmUnavailableException(NameAmUnavailableKind kind, int? status = null)
    : Exception(Describe(kind, status))
{
    /// <summary>The kind of failure.</summary>
    public NameAmUnavailableKind Kind { get; } = kind;

    /// <summary>The HTTP status of the answer, when there was one.</summary>
    public int? Status { get; } = status;

    /// <summary>
    /// Runs inside the base constructor call, so a kind with no case here throws
    /// ArgumentOutOfRangeException before the exception can be created.
    /// </summary>
    private static string Describe(NameAmUnavailableKind kind, int? status)
    {
        var subject = kind switch
        {
            NameAmUnavailableKind.RateLimited => "Name.am limited the rate of the calls.",
            NameAmUnavailableKind.ServerError => "Name.am failed to serve the call.",
            NameAmUnavailableKind.Timeout => "Name.am did not answer in time.",
            NameAmUnavailableKind.Unreachable => "Name.am could not be reached.",
            _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, "The kind is not known.")
        };

        // The status is added only when one was given. For example, RateLimited with 429 reads
        // "Name.am limited the rate of the calls. HTTP 429."
        return status is { } ? $"{subject} HTTP {status.Value}." : subject;
    }
}
