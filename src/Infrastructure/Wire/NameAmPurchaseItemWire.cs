using System.Collections.Generic;
using System.Text;

namespace Renrelia.Hostpanel.Plugins.NameAm.Infrastructure.Wire;

/// <summary>
///     One domain purchase item as Name.am receives it: the TLD as `Name`, the item `Type`, the
///     full `Domain`, the encoded `Plan`, and the optional transfer code, role contacts and
///     nameservers.
/// </summary>
/// <remarks>
///     The printed form masks the transfer code, so it never appears verbatim in logs.
/// </remarks>
internal sealed record NameAmPurchaseItemWire(
    string Name,
    string Type,
    string Domain,
    NameAmPlanWire Plan,
    string? TransferCode,
    NameAmContactWire? RegistrantContacts,
    NameAmContactWire? AdministrativeContacts,
    NameAmContactWire? TechnicalContacts,
    NameAmContactWire? BillingContacts,
    IReadOnlyList<NameAmNameServerWire>? NameServers)
{
    /// <summary>
    /// The compiler-generated record ToString calls this. Returning true tells it members were
    /// written, so it adds the separating space before the closing brace.
    /// </summary>
    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append("Name = ").Append(Name);
        builder.Append(", Type = ").Append(Type);
        builder.Append(", Domain = ").Append(Domain);
        builder.Append(", Plan = ").Append(Plan);
        // Only null stays visible, so a log still shows whether a code was sent. Any real code,
        // even an empty one, prints as ***.
        builder.Append(", TransferCode = ").Append(TransferCode is null ? "null" : "***");
        builder.Append(", RegistrantContacts = ").Append(RegistrantContacts);
        return true;
    }
}
