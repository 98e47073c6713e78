using System.Net;
using System.Net.Http.Headers;
using System.Text;
using Hostpanel.Sdk.Plugins.Http;
using Hostpanel.Sdk.Plugins.Provisioning;
using Renrelia.Hostpanel.Plugins.NameAm.Domain;
using Renrelia.Hostpanel.Plugins.NameAm.Domain.Enums;
using Renrelia.Hostpanel.Plugins.NameAm.Infrastructure.Configuration;
using Renrelia.Hostpanel.Plugins.NameAm.Infrastructure.Enums;
using PluginHttpFault = Hostpanel.Sdk.Plugins.Enums.PluginHttpFault;

namespace Renrelia.Hostpanel.Plugins.NameAm.Infrastructure;

/// <summary>
/// Sends one request at a time and hands back what came back, whatever it came back as.
/// </summary>
/// <remarks>
/// <para>
/// Deciding what a status means is not this type's job. The connection test, the sign-in
/// that recovers from a missing token, and every operation each read the same statuses, so
/// none of them could own that reading without the others having to take it second-hand.
/// </para>
/// <para>
/// It owns everything that can only be decided once the bytes are on the wire: whether the
/// host answered is only knowable from where the exchange ended up, and whether a body is
/// too large is only knowable while it is being read.
/// </para>
/// </remarks>
internal sealed class NameAmHttp
{
    private readonly IPanelTransport _transport;
    private readonly PluginHttp _http;
    private readonly TimeSpan _deadline;
    private readonly TimeProvider _time;

    public NameAmHttp(IPanelTransport transport, TimeSpan deadline, TimeProvider time)
    {
        _transport = transport;
        // The helper gets the same clock as Remaining, so both measure the one deadline alike.
        _http = new PluginHttp(time);
        _deadline = deadline;
        _time = time;
    }

    public async Task<NameAmReply> SendAsync(HttpMethod method, string url, string? json, string? token,
        CancellationToken ct)
    {
        // An invalid or relative URL throws here, outside the try, and so is not translated.
        var address = new Uri(url);
        // One deadline covers both sending and reading. With 30 seconds set and 28 spent before
        // the headers arrive, the body gets 2.
        long started = _time.GetTimestamp();

        try
        {
            var client = _transport.CreateClient();
            using var request = Build(method, address, json, token);
            using var response = await _http.SendAsync(client, request, Remaining(started), ct);

            // This runs before the status or body is looked at, because the host a redirect ended
            // on is only known from the response.
            PluginHttp.EnsureFinalHost(response, address);

            // An answer that says the credential is no good is something a caller owns.
            // A service being down is not, and a caller checking an account's current
            // status must be able to tell the two apart.
            if (NameAmStatuses.UnavailableKind(NameAmStatuses.Classify(response.StatusCode)) is
                { } kind)
            {
                // This is not a PluginHttpException, so it passes the catch below untouched.
                throw new NameAmUnavailableException(kind, (int)response.StatusCode);
            }

            // MaxResponseBytes is 8,388,608 bytes. A larger body surfaces as ResponseTooLarge and
            // becomes TooLarge.
            var body = await _http.ReadBoundedAsync(response, NameAmLimits.MaxResponseBytes, Remaining(started), ct);
            // The body is decoded as UTF-8 whatever charset the reply names; invalid bytes become
            // replacement characters.
            return new NameAmReply(response.StatusCode, Encoding.UTF8.GetString(body));
        }
        catch (PluginHttpException exception)
        {
            throw Translate(exception);
        }
    }

    private TimeSpan Remaining(long started)
    {
        var left = _deadline - _time.GetElapsedTime(started);
        // The result is never zero or negative. Once the deadline is spent, the next step gets one
        // tick and times out at once.
        return left > TimeSpan.Zero ? left : TimeSpan.FromTicks(1);
    }

    private static Exception Translate(PluginHttpException exception) => exception.Fault switch
    {
        PluginHttpFault.ResponseTooLarge => new NameAmUnexpectedReplyException(NameAmUnexpectedKind.TooLarge),
        // A host that was moved underneath us is the same finding as one named from the start.
        PluginHttpFault.DestinationRejected => new NameAmUnexpectedReplyException(NameAmUnexpectedKind.WrongHost),
        PluginHttpFault.Timeout => new NameAmUnavailableException(NameAmUnavailableKind.Timeout),
        _ => new NameAmUnavailableException(NameAmUnavailableKind.Unreachable),
    };

    private static HttpRequestMessage Build(HttpMethod method, Uri address, string? json, string? token)
    {
        var request = new HttpRequestMessage(method, address);
        if (json is not null) request.Content = new StringContent(json, Encoding.UTF8, "application/json");
        // A null token sends no Authorization header, as the login does.
        if (token is not null) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return request;
    }
}

/// <summary>A reply, kept whole because a status is sometimes an answer rather than a failure.</summary>
/// <param name="Status">What the account said.</param>
/// <param name="Body">The reply as it arrived.</param>
internal sealed record NameAmReply(HttpStatusCode Status, string Body)
{
    /// <summary>What the status means.</summary>
    public NameAmStatusClass Class => NameAmStatuses.Classify(Status);

    /// <summary>Stops if the status is anything but a success.</summary>
    /// <exception cref="NameAmUnexpectedReplyException">When the status is anything but a success.</exception>
    public void RequireSuccess()
    {
        // This is checked first so a refused credential is told apart from any other bad status.
        if (Class == NameAmStatusClass.AccessDenied)
        {
            throw new NameAmUnexpectedReplyException(NameAmUnexpectedKind.AccessRefused, (int)Status);
        }
        if (Class != NameAmStatusClass.Success)
        {
            throw new NameAmUnexpectedReplyException(NameAmUnexpectedKind.UnexpectedStatus, (int)Status);
        }
    }
}
