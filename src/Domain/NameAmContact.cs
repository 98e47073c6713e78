using System.Text;

namespace Renrelia.Hostpanel.Plugins.NameAm.Domain;

/// <summary>
/// Registrant contact block for Name.am.
/// </summary>
/// <param name="FirstName">First name.</param>
/// <param name="LastName">Last name.</param>
/// <param name="Organization">Organisation / company. Nullable.</param>
/// <param name="Email">Email address.</param>
/// <param name="Phone">Phone in international format.</param>
/// <param name="Address1">Primary street address.</param>
/// <param name="Address2">Optional second address line. Nullable.</param>
/// <param name="City">City.</param>
/// <param name="State">State / province.</param>
/// <param name="PostalCode">Postal / ZIP code.</param>
/// <param name="Country">ISO-3166 alpha-2 country code.</param>
public sealed record NameAmContact(
    string FirstName,
    string LastName,
    string? Organization,
    string Email,
    string Phone,
    string Address1,
    string? Address2,
    string City,
    string State,
    string PostalCode,
    string Country)
{
    /// <summary>
    /// True when every field required for a purchase is populated.
    /// </summary>
    public bool IsCompleteForPurchase()
        => !string.IsNullOrWhiteSpace(FirstName)
           && !string.IsNullOrWhiteSpace(LastName)
           && !string.IsNullOrWhiteSpace(Email)
           && !string.IsNullOrWhiteSpace(Phone)
           && !string.IsNullOrWhiteSpace(Address1)
           && !string.IsNullOrWhiteSpace(City)
           && !string.IsNullOrWhiteSpace(PostalCode)
           && !string.IsNullOrWhiteSpace(Country);

    /// <summary>
    /// Masks personal data in the generated <see cref="ToString"/> output;
    /// only the country code is printed as is.
    /// </summary>
    private bool PrintMembers(StringBuilder builder)
    {
        // Every field is written out by hand, so a new positional parameter stays out of ToString
        // until it is added here.
        builder.Append("FirstName = ").Append("***");
        builder.Append(", LastName = ").Append("***");
        // Nullable fields print "null" when absent, so output shows whether a value was given
        // without revealing it; an empty string still prints "***".
        builder.Append(", Organization = ").Append(Organization is null ? "null" : "***");
        builder.Append(", Email = ").Append("***");
        builder.Append(", Phone = ").Append("***");
        builder.Append(", Address1 = ").Append("***");
        builder.Append(", Address2 = ").Append(Address2 is null ? "null" : "***");
        builder.Append(", City = ").Append("***");
        builder.Append(", State = ").Append("***");
        builder.Append(", PostalCode = ").Append("***");
        builder.Append(", Country = ").Append(Country);
        // Returning true makes the generated ToString add a space before the closing brace, giving
        // "NameAmContact { FirstName = ***, ... Country = US }".
        return true;
    }
}
