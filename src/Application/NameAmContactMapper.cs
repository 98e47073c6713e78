using Renrelia.Hostpanel.Plugins.NameAm.Domain;
using Hostpanel.Sdk.Plugins.Registrar;

namespace Renrelia.Hostpanel.Plugins.NameAm.Application;

/// <summary>
/// Bidirectional mapper between the SDK's <see cref="RegistrarContact"/>
/// and the plugin's internal <see cref="NameAmContact"/>. Two records, two
/// shapes — the mapper is the single seam that keeps them aligned.
/// </summary>
internal static class NameAmContactMapper
{
    /// <summary>
    /// Named arguments matter because every parameter is a string, so a positional call would
    /// silently swap fields if either record were reordered. Nulls and blanks pass through
    /// unchecked.
    /// </summary>
    public static NameAmContact From(RegistrarContact contact) => new(
        FirstName: contact.FirstName,
        LastName: contact.LastName,
        Organization: contact.Organization,
        Email: contact.Email,
        Phone: contact.Phone,
        Address1: contact.Address1,
        Address2: contact.Address2,
        City: contact.City,
        State: contact.State,
        PostalCode: contact.PostalCode,
        Country: contact.Country);

    /// <summary>
    /// Empty Organization and Address2 become null, so an empty string does not survive a round
    /// trip. Whitespace-only values are kept.
    /// </summary>
    public static RegistrarContact ToRegistrar(NameAmContact contact) => new(
        FirstName: contact.FirstName,
        LastName: contact.LastName,
        Organization: string.IsNullOrEmpty(contact.Organization) ? null : contact.Organization,
        Email: contact.Email,
        Phone: contact.Phone,
        Address1: contact.Address1,
        Address2: string.IsNullOrEmpty(contact.Address2) ? null : contact.Address2,
        City: contact.City,
        State: contact.State,
        PostalCode: contact.PostalCode,
        Country: contact.Country);
}
