using System.Text;
using Hostpanel.Sdk.Plugins.Registrar;
using Renrelia.Hostpanel.Plugins.NameAm.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.NameAm.Domain;

/// <summary>One purchase asked of Name.am, whether for a new domain or for an incoming transfer.</summary>
/// <param name="Kind">What is bought.</param>
/// <param name="Domain">The domain the purchase is for.</param>
/// <param name="Years">The years the purchase covers.</param>
/// <param name="Contact">The person in whose name the domain is registered.</param>
/// <param name="Roles">The contacts Name.am keeps for the other roles.</param>
/// <param name="TransferCode">The authorisation code of a transfer, or <c>null</c> for a new registration.</param>
/// <param name="Nameservers">The name servers the domain is delegated to.</param>
public sealed record NameAmPurchase(
    NameAmPurchaseKind Kind,
    NameAmDomainName Domain,
    int Years,
    RegistrarContact Contact,
    RegistrarRoleContacts Roles,
    string? TransferCode,
    IReadOnlyList<string> Nameservers)
{
    /// <summary>The length of the individual registration an incoming transfer starts the domain with.</summary>
    public const int TransferTermYears = 1;

    /// <summary>
    /// Replaces the text the record prints, so logs never show the transfer code. Nameservers give
    /// only their count, and Roles are not printed at all. Returning true tells the record that
    /// members were written.
    /// </summary>
    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append("Kind = ").Append(Kind);
        builder.Append(", Domain = ").Append(Domain);
        builder.Append(", Years = ").Append(Years);
        builder.Append(", Contact = ").Append(Contact);
        // Shows only whether a code was given, never the code itself.
        builder.Append(", TransferCode = ").Append(TransferCode is null ? "null" : "***");
        builder.Append(", Nameservers = ").Append(Nameservers.Count);
        return true;
    }
}
