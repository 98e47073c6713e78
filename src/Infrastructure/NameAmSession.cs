using System.Net;
using System.Text.Json;
using Renrelia.Hostpanel.Plugins.NameAm.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.NameAm.Domain;
using Renrelia.Hostpanel.Plugins.NameAm.Domain.Enums;
using Renrelia.Hostpanel.Plugins.NameAm.Infrastructure.Configuration;
using Renrelia.Hostpanel.Plugins.NameAm.Infrastructure.Enums;
using Renrelia.Hostpanel.Plugins.NameAm.Infrastructure.Json;
using Renrelia.Hostpanel.Plugins.NameAm.Infrastructure.Wire;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.NameAm.Infrastructure;

/// <summary>Carries one operation to the account and reads what comes back.</summary>
/// <remarks>
/// Holds the answer a caller reads from each operation in one place, so the translation to
/// the domain types is written once.
/// </remarks>
internal sealed class NameAmSession : INameAmSession
{
    private readonly NameAmHttp _http;
    private readonly ILogger _logger;
    private readonly NameAmConnection _connection;
    private readonly Func<string, CancellationToken, Task<string?>> _renew;
    /// <summary>
    /// The token is replaced after a renewal, so later operations on this session carry the new
    /// one.
    /// </summary>
    private string? _token;

    /// <param name="http">The single place HTTP is done.</param>
    /// <param name="logger">The destination for the plugin's lifecycle records.</param>
    /// <param name="connection">What to call and how to sign in.</param>
    /// <param name="token">What the account is told on the way out.</param>
    /// <param name="renew">
    /// Gets another token once the account says the one asked with is spent, handed the one
    /// that was refused so a token already read from the store is not returned again.
    /// </param>
    public NameAmSession(NameAmHttp http, ILogger logger, NameAmConnection connection, string? token,
        Func<string, CancellationToken, Task<string?>> renew)
    {
        _http = http;
        _logger = logger;
        _connection = connection;
        _token = token;
        _renew = renew;
    }

    public async Task<NameAmAvailability> CheckAvailabilityAsync(NameAmDomainName domain, CancellationToken ct)
    {
        // The body is an array holding the one check.
        string json = NameAmJson.Write(new[] { new NameAmDomainCheckWire(domain.Tld, domain.Full) });

        var reply = await SendAsync(HttpMethod.Post, NameAmEndpoints.DomainCheck, json,
            NameAmOperation.CheckAvailability, ct);
        reply.RequireSuccess();
        using var doc = NameAmJson.Parse(reply.Body);
        return NameAmDomainReader.ReadAvailability(doc.RootElement, domain.Full);
    }

    public async Task<bool> IsAcceptedAsync(CancellationToken ct)
    {
        var reply = await SendAsync(HttpMethod.Get, NameAmEndpoints.User, null, NameAmOperation.ReadAccount, ct);
        // By now an unauthorized reply has had its one renewal attempt in SendAsync. Only
        // AccessDenied means refused; any other non-success throws.
        if (reply.Class == NameAmStatusClass.AccessDenied) return false;
        reply.RequireSuccess();
        return true;
    }

    public async Task<NameAmDomain?> FindDomainAsync(NameAmDomainName domain, CancellationToken ct)
    {
        // The scan is bounded at 500 pages, so a list that keeps reporting a next page ends in
        // ListNeverEnds instead of looping.
        for (int page = 1; page <= NameAmLimits.MaxListPages; page++)
        {
            // Each page's document is disposed at the end of its iteration.
            using var doc = await ReadDomainPageAsync(page, ct);
            var found = NameAmDomainReader.Find(doc.RootElement, domain.Full);
            // A match returns before the next-page check, so a domain on page 1 costs one request.
            if (found is not null) return found;
            if (!NameAmDomainReader.HasNextPage(doc.RootElement, page)) return null;
        }
        throw new NameAmUnexpectedReplyException(NameAmUnexpectedKind.ListNeverEnds);
    }

    public async Task<NameAmDomainPage> ListDomainsPageAsync(int page, CancellationToken ct)
    {
        using var doc = await ReadDomainPageAsync(page, ct);
        return NameAmDomainReader.ReadPage(doc.RootElement, page);
    }

    public async Task<NameAmWriteOutcome> PurchaseAsync(NameAmPurchase purchase, CancellationToken ct)
    {
        string json = NameAmJson.Write(new[] { NameAmWireMapper.ToItem(purchase) });

        var reply = await SendAsync(HttpMethod.Post, NameAmEndpoints.Purchase, json,
            NameAmOperation.Purchase, ct);
        // The status is not checked here. The reader gets the whole reply, because for a write the
        // status can be the answer.
        return NameAmWriteReader.ReadPurchase(reply);
    }

    public async Task<NameAmWriteOutcome> UpdateDomainAsync(NameAmDomainName domain, NameAmDomainChange change,
        CancellationToken ct)
    {
        string json = NameAmJson.Write(NameAmWireMapper.ToUpdate(change));

        var reply = await SendAsync(HttpMethod.Put, NameAmEndpoints.DomainPath(domain.Full), json,
            NameAmOperation.UpdateDomain, ct);
        return NameAmWriteReader.ReadUpdate(reply);
    }

    public async Task<NameAmTransferCode> GetTransferCodeAsync(NameAmDomainName domain, CancellationToken ct)
    {
        string path = NameAmEndpoints.DomainPath(domain.Full) + NameAmEndpoints.TransferSuffix;

        var reply = await SendAsync(HttpMethod.Get, path, null, NameAmOperation.ReadTransferCode, ct);
        // This is checked before RequireSuccess, since a missing domain is a result, not a
        // failure.
        if (reply.Class == NameAmStatusClass.NotFound)
            return new NameAmTransferCode(NameAmLookupOutcome.NotFound, null);

        reply.RequireSuccess();
        using var doc = NameAmJson.Parse(reply.Body);

        // The account answered, so an absent or empty code is a genuine answer rather than a failure to ask.
        string? code = NameAmJson.ReadString(doc.RootElement, NameAmMembers.TransferCode);
        // A whitespace-only code is treated as no code.
        return new NameAmTransferCode(NameAmLookupOutcome.Found,
            string.IsNullOrWhiteSpace(code) ? null : code);
    }

    public async Task<IReadOnlyList<NameAmProduct>> GetProductsAsync(CancellationToken ct)
    {
        var reply = await SendAsync(HttpMethod.Get, NameAmEndpoints.Products, null, NameAmOperation.ReadProducts, ct);
        reply.RequireSuccess();
        using var doc = NameAmJson.Parse(reply.Body);
        return NameAmProductReader.Read(doc.RootElement);
    }

    public async Task<NameAmBalance> GetBalanceAsync(CancellationToken ct)
    {
        // The account the token belongs to carries its balance.
        var reply = await SendAsync(HttpMethod.Get, NameAmEndpoints.User, null, NameAmOperation.ReadBalance, ct);
        reply.RequireSuccess();
        using var doc = NameAmJson.Parse(reply.Body);

        // A success without a readable balance throws rather than reporting zero.
        return NameAmAccountReader.ReadBalance(doc.RootElement)
            ?? throw new NameAmUnexpectedReplyException(NameAmUnexpectedKind.UnreadableBalance);
    }

    /// <remarks>The page is carried on the query string.</remarks>
    private async Task<JsonDocument> ReadDomainPageAsync(int page, CancellationToken ct)
    {
        string path = $"{NameAmEndpoints.Domains}?{NameAmEndpoints.PageParameter}={page}";
        var reply = await SendAsync(HttpMethod.Get, path, null, NameAmOperation.ListDomains, ct);
        reply.RequireSuccess();
        // The caller owns the returned document and must dispose it.
        return NameAmJson.Parse(reply.Body);
    }

    /// <summary>
    /// Sends a request, carrying a token's recovery across the work that makes one.
    /// </summary>
    /// <remarks>
    /// An unauthorized answer is tried once more on a renewed token; when no token can be had,
    /// the refusal is handed back as it came.
    /// </remarks>
    private async Task<NameAmReply> SendAsync(HttpMethod method, string pathAndQuery, string? json,
        NameAmOperation operation, CancellationToken ct)
    {
        string url = NameAmEndpoints.Url(_connection, pathAndQuery);
        var reply = await _http.SendAsync(method, url, json, _token, ct);
        _logger.LogDebug("Name.am {Operation} answered {Status}.", operation, (int)reply.Status);

        // Only 401 triggers renewal. Every other status, 403 included, goes straight back.
        if (reply.Status != HttpStatusCode.Unauthorized) return reply;
        // For an API-key session the renewer always yields null, so the 401 is returned as it
        // came.
        var renewed = await _renew(_token!, ct);
        if (renewed is null) return reply;
        // The renewed token is kept even if the retry fails, so later operations start from it.
        _token = renewed;
        // There is one retry only. A second 401 is returned as is, without renewing again.
        reply = await _http.SendAsync(method, url, json, _token, ct);
        _logger.LogDebug("Name.am {Operation} answered {Status} on a renewed token.", operation, (int)reply.Status);
        return reply;
    }
}
