using System.Security.Cryptography;
using System.Text;
using Hostpanel.Sdk.Plugins.Store;
using Renrelia.Hostpanel.Plugins.NameAm.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.NameAm.Domain;

namespace Renrelia.Hostpanel.Plugins.NameAm.Infrastructure.Storage;

/// <summary>
///     The SDK-shared-store adapter — the host's per-plugin-scoped key/value table. Sealed: an
///     adapter has no subclass by design.
/// </summary>
internal sealed class NameAmPluginTokenStore(IPluginStore store) : INameAmTokenStore
{
    /// <summary>
    ///     The single prefix every key carries — NOT for isolation (every plugin's own store is
    ///     already its own scope), but so this store's keys stay obviously its own within the
    ///     host's table for manual database triage.
    /// </summary>
    private const string KeyPrefix = "nameam:token:";

    /// <inheritdoc />
    public Task<string?> FindAsync(NameAmConnection connection, CancellationToken ct) =>
        store.GetAsync(KeyFor(connection), ct);

    /// <inheritdoc />
    public Task SaveAsync(NameAmConnection connection, string token, CancellationToken ct) =>
        store.SetAsync(KeyFor(connection), token, ct);

    /// <inheritdoc />
    public async Task ForgetAsync(NameAmConnection connection, CancellationToken ct) =>
        await store.RemoveAsync(KeyFor(connection), ct);

    /// <summary>
    ///     A SHA-256 of "ApiUrl|Email" rather than the raw values themselves: the email must not
    ///     appear verbatim in the host's keyspace. ApiUrl participates in the hash, so one
    ///     environment's token is never found for another.
    /// </summary>
    private static string KeyFor(NameAmConnection connection)
    {
        // The "|" separator keeps ApiUrl and Email apart in the hashed text. Changing this text,
        // its order or its encoding changes every key, so tokens saved earlier would no longer be
        // found.
        var canonical = connection.ApiUrl + "|" + connection.Email;
        var digest = SHA256.HashData(Encoding.UTF8.GetBytes(canonical));
        // SHA-256 gives 32 bytes, which become 64 lowercase hex characters after the prefix. Upper
        // or lower case must stay fixed or earlier keys stop matching.
        return KeyPrefix + Convert.ToHexString(digest).ToLowerInvariant();
    }
}
