using System.Text;
using Renrelia.Hostpanel.Plugins.NameAm.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.NameAm.Domain;

/// <summary>The answer Name.am gave for the transfer code of a domain.</summary>
/// <param name="Outcome">What the API said about the code.</param>
/// <param name="Code">The transfer code, when the API released one to the account that owns the domain.</param>
public sealed record NameAmTransferCode(NameAmLookupOutcome Outcome, string? Code)
{
    /// <summary>
    /// Replaces the record's printed text so the transfer code shows as "***" and only its presence
    /// is logged.
    /// </summary>
    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append("Outcome = ").Append(Outcome);
        builder.Append(", Code = ").Append(Code is null ? "null" : "***");
        return true;
    }
}
