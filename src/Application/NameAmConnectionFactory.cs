using Renrelia.Hostpanel.Plugins.NameAm.Domain;

namespace Renrelia.Hostpanel.Plugins.NameAm.Application;

/// <summary>
/// Builds a <see cref="NameAmConnection"/> from a registrar record's
/// resolved, already-decrypted settings.
///
/// <para>
/// <paramref name="credential"/> takes one of two forms, detected
/// from its own shape by
/// <see cref="NameAmConnection.IsApiKey(string)"/>:
/// </para>
///
/// <para>
/// - an <b>account password</b> — paired with a non-blank
/// <paramref name="email"/>.
/// </para>
/// <para>
/// - an <b>API key</b> — when the credential carries the recognised
/// format it is detected as such with the <paramref name="email"/>
/// setting left blank.
/// </para>
/// </summary>
internal static class NameAmConnectionFactory
{
    /// <summary>
    /// name.am's production endpoint — the fallback when the admin's
    /// registrar-record API URL setting is blank.
    /// </summary>
    public const string DefaultApiUrl = "https://api.name.am";

    /// <summary>
    /// Returns <c>null</c> when the stored credential is missing.
    /// An API-key credential needs no email; an account password still
    /// does, and a blank-email row returns <c>null</c> rather
    /// than a connection that would only sign in wrongly later.
    /// <paramref name="apiUrl"/> falls back to <see cref="DefaultApiUrl"/>
    /// when blank; a value that is not an absolute HTTPS URL without user
    /// info, query or fragment returns <c>null</c>.
    /// </summary>
    public static NameAmConnection? Create(
        string? email,
        string? credential,
        string? apiUrl)
    {
        // Trimming before the shape check keeps surrounding whitespace out of both key detection
        // and the credential that is sent.
        var trimmedCredential = credential?.Trim();
        if (string.IsNullOrEmpty(trimmedCredential))
        {
            return null;
        }

        // A key with the recognised format needs no email;
        // an account password falls through to the email requirement.
        var isApiKey = NameAmConnection.IsApiKey(trimmedCredential);
        // An API key drops any stored email, so the connection carries only the key.
        var trimmedEmail = isApiKey ? string.Empty : email?.Trim() ?? string.Empty;
        if (!isApiKey && trimmedEmail.Length == 0)
        {
            return null;
        }

        // A whitespace-only setting counts as blank.
        var trimmedApiUrl = string.IsNullOrWhiteSpace(apiUrl)
            ? DefaultApiUrl
            : apiUrl.Trim();
        if (!Uri.TryCreate(trimmedApiUrl, UriKind.Absolute, out var apiUri)
            || apiUri.Scheme != Uri.UriSchemeHttps
            || !string.IsNullOrEmpty(apiUri.UserInfo)
            || !string.IsNullOrEmpty(apiUri.Query)
            || !string.IsNullOrEmpty(apiUri.Fragment))
        {
            return null;
        }

        return new NameAmConnection(
            trimmedEmail,
            trimmedCredential,
            trimmedApiUrl.TrimEnd('/'));
    }
}
