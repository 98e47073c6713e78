using Renrelia.Hostpanel.Plugins.NameAm.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.NameAm.Domain;
using Renrelia.Hostpanel.Plugins.NameAm.Domain.Enums;
using Renrelia.Hostpanel.Plugins.NameAm.Infrastructure.Configuration;
using Renrelia.Hostpanel.Plugins.NameAm.Infrastructure.Enums;
using Renrelia.Hostpanel.Plugins.NameAm.Infrastructure.Json;
using Renrelia.Hostpanel.Plugins.NameAm.Infrastructure.Wire;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.NameAm.Infrastructure;

/// <summary>Opens a session on the authentication a connection is set to.</summary>
internal sealed class NameAmApiClient : INameAmApi
{
    private readonly NameAmHttp _http;
    private readonly ILogger _logger;
    private readonly INameAmTokenStore _tokens;

    public NameAmApiClient(NameAmHttp http, ILogger logger, INameAmTokenStore tokens)
    {
        _http = http;
        _logger = logger;
        _tokens = tokens;
    }

    public async Task<INameAmSession?> OpenSessionAsync(NameAmConnection connection, CancellationToken ct)
    {
        // An API key is used as given. It is not checked here, and no token is read from or
        // written to the store.
        if (connection.UsesApiKey) return SessionOnApiKey(connection);

        var saved = await _tokens.FindAsync(connection, ct);
        // A saved token is used without checking it. If it has gone stale, the first unauthorized
        // reply goes through RenewAsync.
        if (saved is not null) return SessionOn(connection, saved);

        return await SignInAsync(connection, ct);
    }

    public async Task<INameAmSession?> SignInAsync(NameAmConnection connection, CancellationToken ct)
    {
        if (connection.UsesApiKey)
        {
            var key = SessionOnApiKey(connection);
            // Only a refusal from the account yields null; any other non-success status throws
            // from IsAcceptedAsync.
            return await key.IsAcceptedAsync(ct) ? key : null;
        }

        var token = await LoginAsync(connection, ct);
        return token is null ? null : SessionOn(connection, token);
    }

    private NameAmSession SessionOnApiKey(NameAmConnection connection)
        // The key sits in the account credential, sent as the bearer the server accepts.
        // A key has no renewal, so an expired key stays expired.
        => new NameAmSession(_http, _logger, connection, connection.Credential,
            static (_, _) => Task.FromResult<string?>(null));

    private NameAmSession SessionOn(NameAmConnection connection, string token)
        => new NameAmSession(_http, _logger, connection, token,
            (rejected, ct) => RenewAsync(connection, rejected, ct));

    private async Task<string?> RenewAsync(NameAmConnection connection, string rejected, CancellationToken ct)
    {
        // The store is asked before the account: another request on this connection
        // may have signed in since this one was rejected, and that is the case this
        // exists to handle.
        var saved = await _tokens.FindAsync(connection, ct);
        // The match is ordinal. Handing back the token that was just refused would spend the
        // session's single retry on it.
        if (saved is not null && !string.Equals(saved, rejected, StringComparison.Ordinal)) return saved;

        // When this is null, the session returns the original unauthorized reply.
        return await LoginAsync(connection, ct);
    }

    private async Task<string?> LoginAsync(NameAmConnection connection, CancellationToken ct)
    {
        string json = NameAmJson.Write(new NameAmLoginWire(connection.Email, connection.Credential,
            string.Empty));

        var reply = await _http.SendAsync(HttpMethod.Post, NameAmEndpoints.Url(connection, NameAmEndpoints.Login),
            json, token: null, ct);
        // Only the status is logged. The body, which carries the token, is not.
        _logger.LogDebug("Name.am {Operation} answered {Status}.", NameAmOperation.SignIn, (int)reply.Status);

        switch (reply.Class)
        {
            case NameAmStatusClass.Success:
                break;
            case NameAmStatusClass.AccessDenied or NameAmStatusClass.Rejected:
                // The account refused the login, so a saved token is no longer worth keeping.
                await _tokens.ForgetAsync(connection, ct);
                return null;
            case NameAmStatusClass.PaymentRequired:
            case NameAmStatusClass.NotFound:
            case NameAmStatusClass.Conflict:
            case NameAmStatusClass.RateLimited:
            case NameAmStatusClass.TimedOut:
            case NameAmStatusClass.ServerError:
            case NameAmStatusClass.NotUnderstood:
                throw new NameAmUnexpectedReplyException(NameAmUnexpectedKind.UnexpectedStatus, (int)reply.Status);
            default:
                // A class added later stops here rather than being read as a sign-in reply.
                throw new ArgumentOutOfRangeException(nameof(reply), reply.Class, "The class is not known.");
        }

        // A success that carries no token gives nothing to carry forward.
        string? token;
        using (var doc = NameAmJson.Parse(reply.Body))
            token = NameAmSignInReader.ReadToken(doc.RootElement);
        if (token is null)
        {
            // Forgetting the token keeps the next OpenSessionAsync from reusing an older saved
            // one.
            await _tokens.ForgetAsync(connection, ct);
            return null;
        }

        // It is saved so later sessions on this connection, and RenewAsync in other sessions, can
        // find it.
        await _tokens.SaveAsync(connection, token, ct);
        return token;
    }
}
