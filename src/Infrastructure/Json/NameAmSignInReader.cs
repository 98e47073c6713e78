using System.Text.Json;

namespace Renrelia.Hostpanel.Plugins.NameAm.Infrastructure.Json;

/// <summary>Reads the answer to a login.</summary>
internal static class NameAmSignInReader
{
    /// <summary>The session token, or null when the answer carries none.</summary>
    public static string? ReadToken(JsonElement root) =>
        NameAmJson.ReadString(root, NameAmMembers.AccessToken) is { } token && !string.IsNullOrWhiteSpace(token)
            ? token
            : null;
}
