namespace Renrelia.Hostpanel.Plugins.NameAm.Infrastructure.Wire;

using System.Text;

/// <summary>
/// The contact block of a register body. Note this carries personal data (the registrant), so the
/// text form shows only the country.
/// </summary>
internal sealed record NameAmContactWire(
    string FirstName,
    string LastName,
    string FullName,
    string Organization,
    string Email,
    string Phone,
    string Address1,
    string Address2,
    string City,
    string State,
    string Zip,
    string Country)
{
    /// <summary>
    /// Replaces the record's ToString member listing, so logged contacts show one mask for all
    /// personal fields plus the country.
    /// </summary>
    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append("Contact = ").Append("***");
        builder.Append(", Country = ").Append(Country);
        return true;
    }
}
