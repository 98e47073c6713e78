using System.Text;

namespace Renrelia.Hostpanel.Plugins.NameAm.Domain;

/// <summary>
/// A validated, immutable view of the decrypted <see cref="Renrelia.Hostpanel.Plugins.Contract.V1.PluginConfigValues"/>.
/// <para>
/// <see cref="Email"/> and <see cref="Credential"/> are the two halves of the login request
/// (<c>data.email</c>, <c>data.password</c>). When <see cref="Credential"/> carries the
/// <see cref="ApiKeyPrefix"/>, normal requests send it as the <c>api_key</c> HTTP header instead —
/// every endpoint's <c>security: [tokenAuth: []]</c> fails over to the header —
/// and login, refresh, and write verbs are refused upstream.
/// </para>
/// <para>
/// No <see cref="ToString"/> member echoes a secret into the shared 2,000-row activity log,
/// and every log, exception, and diagnostic surface must keep it that way.
/// </para>
/// </summary>
public sealed record NameAmConnection(string Email, string Credential, string ApiUrl)
{
    public const string ApiKeyPrefix = "nk_live_";

    /// <summary>
    /// Computed on every read, so a with-copy that changes Credential changes this too.
    /// </summary>
    public bool UsesApiKey => IsApiKey(Credential);

    /// <summary>
    /// Replaces the record's generated member printer, so ToString, and any record that prints this
    /// one as a member, shows "***" for Email and Credential and prints only ApiUrl in clear.
    /// </summary>
    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append("Email = ").Append("***");
        builder.Append(", Credential = ").Append("***");
        builder.Append(", ApiUrl = ").Append(ApiUrl);
        return true;
    }

    /// <summary>
    /// Null gives false. Surrounding whitespace is ignored but case is not: " nk_live_x" counts as
    /// a key and "NK_LIVE_x" does not. Credential itself is stored untrimmed.
    /// </summary>
    public static bool IsApiKey(string? credential)
        => credential?.Trim().StartsWith(ApiKeyPrefix, StringComparison.Ordinal) ?? false;
}
