/*
 * Holds the NameAm API's JSON property names as compile-time string constants, grouped by blank
 * lines, with no behaviour or state of its own.
 */
namespace Renrelia.Hostpanel.Plugins.NameAm.Infrastructure.Json;

/// <summary>
/// JSON property names specific to the NameAm API.
/// </summary>
internal static class NameAmMembers
{
    /// <summary>
    /// Each member is a C# const, so its string is copied into every use site at compile time;
    /// since the class is internal, all those sites are in this assembly and rebuild together.
    /// </summary>
    public const string AccessToken = "accessToken";
    public const string TransferCode = "transferCode";
    public const string Docs = "docs";
    public const string HasNextPage = "hasNextPage";
    public const string TotalPages = "totalPages";

    /// <summary>
    /// Each value is the literal member name, case included; editing a string changes the name at
    /// every reference, while renaming a constant leaves the JSON name unchanged.
    /// </summary>
    public const string Domain = "domain";
    public const string Tld = "tld";
    public const string Available = "available";
    public const string Status = "status";
    public const string Registered = "registered";
    public const string Expiration = "expiration";

    public const string Records = "records";
    public const string RegistrantContacts = "registrantContacts";

    public const string FirstName = "firstName";
    public const string LastName = "lastName";
    public const string Organization = "organization";
    public const string Email = "email";
    public const string Phone = "phone";
    public const string Address1 = "address1";
    public const string Address2 = "address2";
    public const string City = "city";
    public const string State = "state";
    public const string Zip = "zip";
    public const string Country = "country";

    public const string Type = "type";
    public const string Content = "content";
    public const string Ttl = "ttl";
    public const string Priority = "priority";
    public const string Name = "name";

    public const string Plans = "plans";
    public const string Behavior = "behavior";
    public const string Duration = "duration";
    public const string CurrentPrice = "currentPrice";

    public const string DnsSec = "dnsSec";
    public const string Tag = "tag";
    public const string Algorithm = "algorithm";
    public const string DigestType = "digestType";
    public const string Digest = "digest";

    public const string Premium = "premium";
    public const string Valid = "valid";
    public const string Balance = "balance";
    public const string Currency = "currency";

    /// <summary>
    /// Every string in this class is distinct from the others, so no two constants name the same
    /// member.
    /// </summary>
    public const string Message = "message";
    public const string Error = "error";
}
