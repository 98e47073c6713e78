namespace Renrelia.Hostpanel.Plugins.NameAm.Infrastructure.Configuration;

using Renrelia.Hostpanel.Plugins.NameAm.Domain;

/// <summary>
/// NameAM API v1 path catalogue — the single place these strings live. Endpoints
/// are named after the operation, not the HTTP verb, so each is greppable to its call site.
/// <para>
/// Lowercase and trailing-slash exact. Note login is nested at <c>/auth/login</c>, not
/// <c>/client/auth/login</c> — the API host is already the client API.
/// </para>
/// </summary>
internal static class NameAmEndpoints
{
    public const string Login = "/auth/login";

    /// <summary>
    /// The credential check. Session-only — a scoped API key is rejected with 403/METHOD_FORBIDDEN by
    /// design, because the API-key path in <c>TokenGuard</c> returns before the scope chain loads.
    /// </summary>
    public const string User = "/client/user";

    public const string Domains = "/client/domains";
    public const string DomainCheck = "/client/domains/check";
    public const string Purchase = "/client/carts/purchase";
    public const string Products = "/client/products";

    public const string TransferSuffix = "/transfer";
    public const string PageParameter = "page";

    public static string DomainPath(string domainName)
    {
        // Rejects null, empty or whitespace names up front. Otherwise an empty name would yield
        // "/client/domains/", a bare trailing-slash path.
        ArgumentException.ThrowIfNullOrWhiteSpace(domainName);
        // Escaped as a single path segment, so a '/', '?' or space in the name cannot change the
        // path or start a query: "a b.am" becomes "a%20b.am".
        return $"{Domains}/{Uri.EscapeDataString(domainName)}";
    }

    /// <summary>The connection's base with a path appended. The base carries no trailing slash by construction.</summary>
    public static string Url(NameAmConnection connection, string pathAndQuery) => connection.ApiUrl + pathAndQuery;
}
