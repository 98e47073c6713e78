using Renrelia.Hostpanel.Plugins.NameAm.Domain;
using Renrelia.Hostpanel.Plugins.NameAm.Domain.Enums;
using Renrelia.Hostpanel.Plugins.NameAm.Infrastructure.Enums;

namespace Renrelia.Hostpanel.Plugins.NameAm.Infrastructure.Json;

/// <summary>Reads the answer to a write, where the status itself is the answer.</summary>
internal static class NameAmWriteReader
{
    /// <summary>
    /// A purchase counts as accepted only with the status of the order in the body. A purchase has no
    /// not-found answer: a name Name.am does not know is not to be had.
    /// </summary>
    public static NameAmWriteOutcome ReadPurchase(NameAmReply reply)
    {
        var outcome = Read(reply);
        if (outcome is NameAmWriteOutcome.NotFound)
        {
            return NameAmWriteOutcome.DomainUnavailable;
        }

        if (outcome is NameAmWriteOutcome.Accepted)
        {
            using var doc = NameAmJson.Parse(reply.Body);
            if (doc.RootElement.ValueKind != System.Text.Json.JsonValueKind.Object
                || !doc.RootElement.TryGetProperty(NameAmMembers.Status, out _))
            {
                throw new NameAmUnexpectedReplyException(NameAmUnexpectedKind.NoProofOfPurchase);
            }
        }

        return outcome;
    }

    public static NameAmWriteOutcome ReadUpdate(NameAmReply reply) => Read(reply);

    /// <summary>A status that settles nothing for a write throws.</summary>
    private static NameAmWriteOutcome Read(NameAmReply reply) => reply.Class switch
    {
        NameAmStatusClass.Success => NameAmWriteOutcome.Accepted,
        NameAmStatusClass.NotFound => NameAmWriteOutcome.NotFound,
        NameAmStatusClass.PaymentRequired => NameAmWriteOutcome.InsufficientFunds,
        NameAmStatusClass.Conflict => NameAmWriteOutcome.DomainUnavailable,
        NameAmStatusClass.Rejected => NameAmWriteOutcome.Declined,
        NameAmStatusClass.AccessDenied => NameAmWriteOutcome.NotAuthorised,
        _ => throw new NameAmUnexpectedReplyException(NameAmUnexpectedKind.UnexpectedStatus, (int)reply.Status),
    };
}
