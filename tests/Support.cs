/*
 * AgainstApi starts the test API server on a free loopback port before each test, builds the
 * plugin from settings through Panel.Load, and reads raw domain rows straight from the API.
 * Scripted is a transport that returns answers the test writes and records each request it
 * receives. Panel holds the shared contexts and factory helpers that both paths use. Plugin,
 * Account and RowAsync all depend on Url, which is set only after InitializeAsync has started the
 * server.
 */
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using Hostpanel.Host;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Registrar;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using NameAmApi;
using Renrelia.Hostpanel.Plugins.NameAm.Application;

namespace NameAm.Tests;

/// <summary>The API stand-in on a free loopback port, fresh from its seed, and the plugin built as the panel builds it.</summary>
public abstract class AgainstApi : IAsyncLifetime
{
    /// <summary>
    /// These credentials must match the account the server seeds; tests sign in with them by
    /// password or by key.
    /// </summary>
    public const string Email = "owner@example.am";
    public const string Password = "correct-horse-42";
    public const string ApiKey = "nk_live_3f9a1c7e5b2d4a60";

    private WebApplication api = null!;

    protected string Url { get; private set; } = "";

    protected NameAmRegistrarPlugin Plugin { get; private set; } = null!;

    /// <summary>
    /// Each access builds a new connection from email, password and the server's URL, and tests
    /// vary it with with-expressions.
    /// </summary>
    protected RegistrarConnection Account => new(Email, Password, Url, null, false);

    public async Task InitializeAsync()
    {
        // Port 0 lets the OS pick a free port; the actual address is read back from Urls once the
        // server has started.
        api = NameAmApiServer.Build(["--urls", "https://127.0.0.1:0"]);
        await api.StartAsync();
        // Single throws if the server bound more than one address.
        Url = api.Urls.Single();
        Plugin = Build(new() { ["email"] = Email, ["password"] = Password, ["api_url"] = Url });
    }

    public async Task DisposeAsync() => await api.DisposeAsync();

    protected static NameAmRegistrarPlugin Build(Dictionary<string, string?> settings) =>
        Panel.Load(new LoopbackTransport(), settings);

    /// <summary>The account's row of the domain as the API holds it now.</summary>
    protected async Task<JsonObject?> RowAsync(string domain)
    {
        // This client is separate from the plugin's and authenticates with the API key directly,
        // so rows come back unmapped.
        using var client = new LoopbackTransport().CreateClient();
        client.DefaultRequestHeaders.Authorization = new("Bearer", ApiKey);
        // Pages are read from 1 until the row is found or hasNextPage is false; a domain absent
        // from every page yields null.
        for (var page = 1; ; page++)
        {
            var body = JsonNode.Parse(await client.GetStringAsync($"{Url}/client/domains?page={page}"))!;
            if (body["docs"]!.AsArray().FirstOrDefault(row => (string?)row!["domain"] == domain) is { } found)
            {
                return found.AsObject();
            }

            if (!(bool)body["hasNextPage"]!)
            {
                return null;
            }
        }
    }
}

/// <summary>A transport whose every answer the test writes; for faults the API stand-in never gives.</summary>
public sealed class Scripted(Func<HttpRequestMessage, HttpResponseMessage> answer) : IPanelTransport
{
    /// <summary>
    /// The base URL a plugin built on this transport should be configured with.
    /// </summary>
    public const string Url = "https://api.nameam.test";

    /// <summary>
    /// Method and path of each request in arrival order, so tests can assert which calls were made.
    /// </summary>
    public List<string> Sent { get; } = [];

    private Func<HttpRequestMessage, HttpResponseMessage> Answer { get; } = answer;

    /// <summary>
    /// Each client gets a new Handler, but every handler shares this instance's Sent list and
    /// Answer.
    /// </summary>
    public HttpClient CreateClient() => new(new Handler(this));

    public static HttpResponseMessage Json(string body, HttpStatusCode status = HttpStatusCode.OK) =>
        new(status) { Content = new StringContent(body, Encoding.UTF8, "application/json") };

    private sealed class Handler(Scripted script) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            script.Sent.Add($"{request.Method} {request.RequestUri!.PathAndQuery}");
            var response = script.Answer(request);
            // RequestMessage is set only when the scripted answer left it unset, as on a response
            // from a real send.
            response.RequestMessage ??= request;
            return Task.FromResult(response);
        }
    }
}

/// <summary>The contexts the panel hands in.</summary>
public static class Panel
{
    public static readonly CancellationToken None = CancellationToken.None;

    public static readonly RegistrarContact Contact = new(
        "Anahit", "Petrosyan", "Renrelia LLC", "anahit@example.am", "+374.10123456", "1 Abovyan St", null,
        "Yerevan", "Yerevan", "0001", "AM");

    public static readonly Dictionary<string, string> NoAttributes = [];

    public static RegistrarDomain Domain(string name) => new(name, name);

    /// <summary>The plugin as the panel builds it: its settings, a logger, the transport and a store of its own.</summary>
    public static NameAmRegistrarPlugin Load(IPanelTransport transport, Dictionary<string, string?> settings) => new(
        new ConfigurationBuilder().AddInMemoryCollection(settings).Build(),
        NullLogger<NameAmRegistrarPlugin>.Instance,
        transport,
        new MemoryPluginStore());

    /// <summary>
    /// Defaults are one year, no privacy, a single nameserver and no extra attributes unless a
    /// caller overrides them.
    /// </summary>
    public static RegistrarRegisterContext Register(RegistrarConnection account, string name, int years = 1, bool privacy = false) =>
        new(account, name, years, Contact, RegistrarRoleContacts.None, ["ns1.renrelia.am"], privacy, NoAttributes);

    public static RegistrarTransferContext Transfer(RegistrarConnection account, string name, string? code) =>
        new(account, name, code, false, NoAttributes, Contact, RegistrarRoleContacts.None);
}
