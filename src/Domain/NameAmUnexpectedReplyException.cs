using Renrelia.Hostpanel.Plugins.NameAm.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.NameAm.Domain;

/// <summary>
///     Raised when the API of Name.am answered, and not with what the call needs, be it a page that is not the
///     API, a number the calls rest on that is not there, or one far above any answer the API gave.
/// </summary>
/// <param name="kind">The shape of the answer.</param>
/// <param name="status">The HTTP status of the answer, when the check is about the status.</param>
public sealed class NameAmUnexpectedReplyException(NameAmUnexpectedKind kind, int? status = null)
    : Exception(Describe(kind, status))
{
    /// <summary>The shape of the answer.</summary>
    public NameAmUnexpectedKind Kind { get; } = kind;

    /// <summary>The HTTP status of the answer, when the check is about the status.</summary>
    public int? Status { get; } = status;

    /// <summary>
    /// Builds the message inside the base constructor call, so the text is fixed when the exception
    /// is created.
    /// </summary>
    private static string Describe(NameAmUnexpectedKind kind, int? status)
    {
        // Every kind needs a case here. A new kind without one makes creating this exception throw
        // ArgumentOutOfRangeException, and that error replaces the one meant to be reported.
        var subject = kind switch
        {
            NameAmUnexpectedKind.NotApi => "Name.am answered something that is not its API.",
            NameAmUnexpectedKind.TooLarge => "Name.am answered more than the plugin reads.",
            NameAmUnexpectedKind.WrongHost => "The answer did not come from the address of the API.",
            NameAmUnexpectedKind.UnexpectedStatus => "Name.am answered a status that settles nothing for this call.",
            NameAmUnexpectedKind.NoProofOfPurchase => "Name.am did not confirm the purchase.",
            NameAmUnexpectedKind.ListNeverEnds => "The domain list of Name.am did not end.",
            NameAmUnexpectedKind.UnreadableWhois => "Name.am gave no usable dates for the domain.",
            NameAmUnexpectedKind.UnreadableZone =>
                "The DNS zone holds a record that could not be read, so it was not rewritten.",
            NameAmUnexpectedKind.UnreadableDnssec =>
                "The domain lists a DNSSEC record that could not be read, so the set is not complete.",
            NameAmUnexpectedKind.AccessRefused =>
                "Name.am refused the credential of the account for this call.",
            NameAmUnexpectedKind.SettingsNotApplied =>
                "Name.am did not take the switches that came with the order.",
            NameAmUnexpectedKind.UnreadableBalance =>
                "The profile of the account states no balance the plugin can read.",
            _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, "The kind is not known.")
        };

        // The status follows the message only when given. For example, UnexpectedStatus with 302
        // ends in "HTTP 302.", and without a status the message stands alone.
        return status is { } ? $"{subject} HTTP {status.Value}." : subject;
    }
}
