using Hostpanel.Sdk.Plugins.Registrar;

namespace Renrelia.Hostpanel.Plugins.NameAm.Domain;

/// <summary>
/// Purchase-completeness for a <see cref="RegistrarContact"/>.
/// <para>
/// The plugin's own adapter calls these in <c>RegisterDomainAsync</c> and never delegates
/// validation to the backend, which reuses <c>RegisterDomain</c> for transfer and renew — so a
/// failure here must fire for one action and not the others. The wording matters: these
/// messages reach <c>sync_results</c> verbatim.
/// </para>
/// </summary>
public static class NameAmContactChecks
{
    /// <summary>
    /// All eight fields must hold a non-whitespace value, and an empty or spaces-only string counts
    /// as missing, so Phone "  " fails. The check only reads the contact and never trims or
    /// rewrites it. AreCompleteForPurchase applies this to each role that is present.
    /// </summary>
    public static bool IsCompleteForPurchase(this RegistrarContact contact)
        => !string.IsNullOrWhiteSpace(contact.FirstName)
           && !string.IsNullOrWhiteSpace(contact.LastName)
           && !string.IsNullOrWhiteSpace(contact.Email)
           && !string.IsNullOrWhiteSpace(contact.Phone)
           && !string.IsNullOrWhiteSpace(contact.Address1)
           && !string.IsNullOrWhiteSpace(contact.City)
           && !string.IsNullOrWhiteSpace(contact.PostalCode)
           && !string.IsNullOrWhiteSpace(contact.Country);

    /// <summary>
    /// The gate as the adapter uses it. A <c>null</c> Technical or Billing role is complete — it means
    /// "use the Admin contact", which the API requires five times and which <see cref="NameAmContactDto"/>
    /// implements once.
    /// </summary>
    public static bool AreCompleteForPurchase(this RegistrarRoleContacts roles)
        => (roles.Admin is not { } admin || admin.IsCompleteForPurchase())
           && (roles.Technical is not { } technical || technical.IsCompleteForPurchase())
           && (roles.Billing is not { } billing || billing.IsCompleteForPurchase());
}
