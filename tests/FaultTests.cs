/*
 * Drives the registrar plugin through failure paths with scripted HTTP replies. Each test builds a
 * Scripted handler that chooses a reply per request and loads the plugin over it with Build. It
 * then checks the returned reason or outcome, or the Kind of the thrown exception, together with
 * the requests recorded in Sent. Validation tests use a handler that throws on any request, so an
 * empty Sent shows that each refusal came before the network.
 */
using System.Net;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Registrar;
using Hostpanel.Sdk.Plugins.Results;
using Renrelia.Hostpanel.Plugins.NameAm.Application;
using Renrelia.Hostpanel.Plugins.NameAm.Domain;
using Renrelia.Hostpanel.Plugins.NameAm.Domain.Enums;
using static NameAm.Tests.Panel;
using static NameAm.Tests.Scripted;
using Reason = Hostpanel.Sdk.Plugins.Enums.RegistrarRefusalReason;

namespace NameAm.Tests;

/// <summary>The rules behind the jobs on answers the API stand-in never gives, and what is refused before anything is sent.</summary>
public sealed class FaultTests
{
    /// <summary>
    /// One active x.am listing with a single A record at TTL 60. Tests derive variants from it by
    /// plain string replacement, so the replaced substrings (the records array, the registered
    /// member and the 2026-01-01 date) must stay exactly as written here.
    /// </summary>
    private const string Row =
        """{"domain":"x.am","status":"active","registered":"2024-01-01 00:00:00","expiration":"2026-01-01 00:00:00","records":[{"type":"A","name":"@","content":"192.0.2.1","ttl":60}]}""";

    private static readonly CancellationToken None = CancellationToken.None;
    /// <summary>
    /// Key leaves the account name empty and fills the key slot. Password puts the account password
    /// in that same slot and adds an account name, and the token test expects a Password connection
    /// to log in first.
    /// </summary>
    private static readonly RegistrarConnection Key = new(null, AgainstApi.ApiKey, Url, null, false);
    private static readonly RegistrarConnection Password = new(AgainstApi.Email, AgainstApi.Password, Url, null, false);

    /// <summary>
    /// Sets the password setting only when credential is given, and only the status test passes
    /// one.
    /// </summary>
    private static NameAmRegistrarPlugin Build(Scripted script, string? credential = null) =>
        Load(script, new() { ["password"] = credential, ["api_url"] = Url });

    /// <summary>The list answers the given rows, one page a read and the last one again; every other call answers <paramref name="write"/>.</summary>
    private static Scripted Script(HttpStatusCode write, string body, params string[] pages)
    {
        // Counts list reads for this handler, and Math.Min pins every read past the end to the
        // last page. For example, with pages ("", Row), the first read gives docs [] and every
        // later read gives [Row].
        var lists = 0;
        // The $$ raw string keeps single braces as literal JSON, and only {{...}} interpolates.
        return new(request => request.RequestUri!.AbsolutePath == "/client/domains"
            ? Json($$"""{"docs":[{{pages[Math.Min(lists++, pages.Length - 1)]}}],"hasNextPage":false}""")
            : Json(body, write));
    }

    [Fact]
    public async Task Orders_with_bad_input_are_refused_before_anything_is_sent()
    {
        // Any request the plugin sends throws here, so the test fails instead of getting a
        // refusal.
        var script = new Scripted(_ => throw new InvalidOperationException("Nothing may be sent."));
        var plugin = Build(script);
        var incomplete = Contact with { Phone = " " };
        var order = Register(Key, "new.am");

        // "bad..am" has an empty label.
        Assert.Equal(Reason.InvalidDomainName, (await plugin.CheckAvailabilityAsync(new(Key, "bad..am"), None)).Reason);
        Assert.Equal(Reason.InvalidDomainName, (await plugin.RegisterAsync(order with { DomainName = "am" }, None)).Reason);
        // A phone of only whitespace counts as missing. The next assertion expects the same check
        // on a contact in the second position of RegistrarRoleContacts.
        Assert.Equal(Reason.ContactDetailsRequired, (await plugin.RegisterAsync(order with { Contact = incomplete }, None)).Reason);
        Assert.Equal(Reason.ContactDetailsRequired,
            (await plugin.RegisterAsync(order with { RoleContacts = new(null, incomplete, null) }, None)).Reason);
        // Zero years is refused, and so is any extended attribute, even an unknown key.
        Assert.Equal(Reason.DomainInvalid, (await plugin.RegisterAsync(order with { Years = 0 }, None)).Reason);
        Assert.Equal(Reason.DomainInvalid,
            (await plugin.RegisterAsync(order with { ExtendedAttributes = new Dictionary<string, string> { ["x"] = "y" } }, None)).Reason);
        // A blank EPP code is refused, and so is a transfer that asks for WHOIS privacy.
        Assert.Equal(Reason.EppCodeRequired, (await plugin.TransferAsync(Transfer(Key, "new.am", " "), None)).Reason);
        Assert.Equal(Reason.DomainInvalid,
            (await plugin.TransferAsync(Transfer(Key, "new.am", "CODE") with { WhoisPrivacy = true }, None)).Reason);
        Assert.Equal(Reason.DomainInvalid, (await plugin.RenewAsync(new(Key, Domain("new.am"), 0, null), None)).Reason);
        // A malformed name on renewal is expected to give a NotFound outcome, not a refusal
        // reason.
        Assert.Equal(ResultOutcome.NotFound, (await plugin.RenewAsync(new(Key, Domain("bad..am"), 1, null), None)).Outcome);
        Assert.Empty(script.Sent);
    }

    [Fact]
    public async Task Changes_and_accounts_with_bad_input_are_refused_before_anything_is_sent()
    {
        var script = new Scripted(_ => throw new InvalidOperationException("Nothing may be sent."));
        var plugin = Build(script);
        var domain = Domain("x.am");

        // The cursors are zero, negative, space-led, comma-grouped, and beyond int.MaxValue
        // (99999999999 > 2147483647). Each is expected to give DomainUnavailable.
        foreach (var cursor in new[] { "0", "-1", " 2", "1,000", "99999999999" })
        {
            Assert.Equal(Reason.DomainUnavailable, (await plugin.ListDomainsAsync(new(Key, cursor), None)).Reason);
        }

        // An empty nameserver list and a list with one blank host both count as incomplete.
        Assert.Equal(Reason.IncompleteDetails, (await plugin.SetNameserversAsync(new(Key, domain, []), None)).Reason);
        Assert.Equal(Reason.IncompleteDetails, (await plugin.SetNameserversAsync(new(Key, domain, ["ns1.x.am", " "]), None)).Reason);
        // Extended attributes on a contact change are refused as DomainUnavailable, while an empty
        // email is refused as InvalidContactInformation.
        Assert.Equal(Reason.DomainUnavailable, (await plugin.SetContactAsync(
            new(Key, domain, Contact, RegistrarRoleContacts.None, new Dictionary<string, string> { ["x"] = "y" }), None)).Reason);
        Assert.Equal(Reason.InvalidContactInformation, (await plugin.SetContactAsync(
            new(Key, domain, Contact with { Email = "" }, RegistrarRoleContacts.None, NoAttributes), None)).Reason);
        Assert.Equal(ResultOutcome.NotFound, (await plugin.GetContactAsync(new(Key, Domain("bad..am")), None)).Outcome);
        // The three accounts have a blank API key, an empty account name, and an http API URL
        // other than the configured one. Both the balance read and the connection test must reject
        // each one.
        foreach (var account in new[] { Key with { ApiKey = " " }, Password with { AccountName = "" }, Key with { ApiUrl = "http://api.nameam.test" } })
        {
            Assert.Equal(Reason.InvalidCredentials, (await plugin.GetBalanceAsync(new(account), None)).Reason);
            Assert.Equal(PanelConnectionOutcome.InvalidSettings, (await plugin.TestConnectionAsync(new(account), None)).Outcome);
        }

        Assert.Empty(script.Sent);
    }

    [Fact]
    public async Task An_order_refused_yet_held_counts_as_placed_and_a_lack_of_funds_is_not_looked_into()
    {
        // The first list read is empty, the purchase answers 409, and the second list read shows
        // x.am held. The assertions below expect AlreadyDone carrying the row's expiry and exactly
        // three requests.
        var refusedYetHeld = Script(HttpStatusCode.Conflict, "{}", "", Row);
        // The purchase answers 402. Sent must hold only the list read and the purchase, with no
        // follow-up read to look into the refusal.
        var poor = Script(HttpStatusCode.PaymentRequired, "{}", "");
        // The renewal answers 422, but the later list read shows the expiry one year on, from 2026
        // to 2027, matching the one year asked for. The test expects that to be taken as the
        // renewal being done.
        var renewedAnyway = Script(HttpStatusCode.UnprocessableEntity, "{}", Row, Row.Replace("2026-01-01", "2027-01-01"));

        var order = await Build(refusedYetHeld).RegisterAsync(Register(Key, "x.am"), None);
        var refused = await Build(poor).RegisterAsync(Register(Key, "x.am"), None);
        var renewal = await Build(renewedAnyway).RenewAsync(
            new(Key, Domain("x.am"), 1, DateTimeOffset.Parse("2026-01-01T00:00:00Z")), None);

        Assert.Equal(new RegistrarOrder("x.am", DateTimeOffset.Parse("2026-01-01T00:00:00Z"), false), order.Value);
        Assert.Equal(ResultOutcome.AlreadyDone, order.Outcome);
        Assert.Equal(["GET /client/domains?page=1", "POST /client/carts/purchase", "GET /client/domains?page=1"], refusedYetHeld.Sent);
        Assert.Equal(Reason.InsufficientFunds, refused.Reason);
        Assert.Equal(2, poor.Sent.Count);
        Assert.Equal(ResultOutcome.AlreadyDone, renewal.Outcome);
        Assert.Equal(DateTimeOffset.Parse("2027-01-01T00:00:00Z"), renewal.Value!.ExpiresAt);
    }

    [Fact]
    public async Task A_purchase_must_be_proven_and_its_settings_taken()
    {
        // The purchase reply lacks a paid status and every list read is empty. The order is
        // expected to throw NoProofOfPurchase rather than return an outcome.
        var unproven = Script(HttpStatusCode.OK, "{}", "");
        // The purchase is paid but every PUT answers 422. With privacy asked for, the order is
        // expected to throw SettingsNotApplied.
        var settingsRefused = new Scripted(request => request.RequestUri!.AbsolutePath == "/client/domains"
            ? Json("""{"docs":[],"hasNextPage":false}""")
            : request.Method == HttpMethod.Put ? Json("{}", HttpStatusCode.UnprocessableEntity) : Json("""{"status":"paid"}"""));

        var noProof = await Assert.ThrowsAsync<NameAmUnexpectedReplyException>(
            () => Build(unproven).RegisterAsync(Register(Key, "x.am"), None));
        var notApplied = await Assert.ThrowsAsync<NameAmUnexpectedReplyException>(
            () => Build(settingsRefused).RegisterAsync(Register(Key, "x.am", privacy: true), None));

        Assert.Equal(NameAmUnexpectedKind.NoProofOfPurchase, noProof.Kind);
        Assert.Equal(NameAmUnexpectedKind.SettingsNotApplied, notApplied.Kind);
    }

    [Fact]
    public async Task A_saved_token_is_reused_and_renewed_once_after_a_401()
    {
        // Holds the tokens the handler currently accepts. Each login mints the next numbered token
        // and adds it, so logins counts the tokens minted.
        var valid = new HashSet<string>();
        var logins = 0;
        var script = new Scripted(request =>
        {
            if (request.RequestUri!.AbsolutePath == "/auth/login")
            {
                valid.Add($"token-{++logins}");
                return Json($$"""{"accessToken":"token-{{logins}}"}""");
            }

            return valid.Contains(request.Headers.Authorization?.Parameter ?? "")
                ? Json("""{"balance":10,"currency":"AMD"}""")
                : Json("{}", HttpStatusCode.Unauthorized);
        });
        var plugin = Build(script);

        await plugin.GetBalanceAsync(new(Password), None);
        await plugin.GetBalanceAsync(new(Password), None);
        // Two reads with one login show that the saved token is reused.
        Assert.Equal(1, logins);

        // Clearing the set makes the saved token answer 401. The plugin is expected to log in once
        // more and retry the read, which the last three entries of Sent show.
        valid.Clear();
        var renewed = await plugin.GetBalanceAsync(new(Password), None);
        Assert.Equal(10m, renewed.Value!.Amount);
        Assert.Equal(["GET /client/user", "POST /auth/login", "GET /client/user"], script.Sent[^3..]);

        // Every login succeeds here but every other call answers 401. Sent must show exactly one
        // retry before InvalidCredentials, with no loop.
        var spent = new Scripted(request => request.RequestUri!.AbsolutePath == "/auth/login"
            ? Json("""{"accessToken":"spent"}""")
            : Json("{}", HttpStatusCode.Unauthorized));
        var refusedTwice = await Build(spent).GetBalanceAsync(new(Password), None);
        Assert.Equal(["POST /auth/login", "GET /client/user", "POST /auth/login", "GET /client/user"], spent.Sent);
        Assert.Equal(Reason.InvalidCredentials, refusedTwice.Reason);
    }

    [Theory]
    [InlineData(HttpStatusCode.TooManyRequests, NameAmUnavailableKind.RateLimited)]
    [InlineData(HttpStatusCode.RequestTimeout, NameAmUnavailableKind.Timeout)]
    [InlineData(HttpStatusCode.BadGateway, NameAmUnavailableKind.ServerError)]
    public async Task Statuses_that_mean_unavailable_are_thrown_and_reported_unreachable(HttpStatusCode status, NameAmUnavailableKind kind)
    {
        // Every request gets the same status, so GetStatusAsync meets it too. It is expected to
        // report an Error health of status.unreachable instead of throwing.
        var script = new Scripted(_ => Json("{}", status));

        var thrown = await Assert.ThrowsAsync<NameAmUnavailableException>(() => Build(script).GetBalanceAsync(new(Key), None));

        Assert.Equal(kind, thrown.Kind);
        Assert.Equal(new(PluginHealth.Error, "status.unreachable"), await Build(script, AgainstApi.ApiKey).GetStatusAsync(None));
    }

    [Fact]
    public async Task A_body_too_large_an_answer_from_another_host_and_no_host_at_all_are_told_apart()
    {
        // The body is one byte past 8 MiB (8388609 bytes).
        var large = new Scripted(_ => new(HttpStatusCode.OK) { Content = new ByteArrayContent(new byte[8 * 1024 * 1024 + 1]) });
        // The reply's RequestMessage names a different host from the one the plugin was set up
        // with.
        var moved = new Scripted(_ => new(HttpStatusCode.OK)
        {
            Content = new StringContent("{}"),
            RequestMessage = new(HttpMethod.Get, "https://elsewhere.test/client/user"),
        });
        // A transport failure is expected as NameAmUnavailableException, not as an unexpected
        // reply.
        var gone = new Scripted(_ => throw new HttpRequestException("No route to host."));

        var tooLarge = await Assert.ThrowsAsync<NameAmUnexpectedReplyException>(() => Build(large).GetBalanceAsync(new(Key), None));
        var wrongHost = await Assert.ThrowsAsync<NameAmUnexpectedReplyException>(() => Build(moved).GetBalanceAsync(new(Key), None));
        var unreachable = await Assert.ThrowsAsync<NameAmUnavailableException>(() => Build(gone).GetBalanceAsync(new(Key), None));

        Assert.Equal(NameAmUnexpectedKind.TooLarge, tooLarge.Kind);
        Assert.Equal(NameAmUnexpectedKind.WrongHost, wrongHost.Kind);
        Assert.Equal(NameAmUnavailableKind.Unreachable, unreachable.Kind);
    }

    [Fact]
    public async Task The_readers_refuse_what_they_cannot_read_and_invent_nothing()
    {
        var domain = Domain("x.am");
        // Adds a record lacking content and TTL and a DNSSEC entry with only a string tag, and
        // removes the registered member.
        var unreadable = Row.Replace("""[{"type":"A","name":"@","content":"192.0.2.1","ttl":60}]""",
            """[{"type":"A","name":"@","content":"192.0.2.1","ttl":60},{"type":"A","name":"@"}],"dnsSec":[{"tag":"x"}]""")
            .Replace("\"registered\":\"2024-01-01 00:00:00\",", "");
        var script = Script(HttpStatusCode.OK, "{}", unreadable);
        var plugin = Build(script);

        async Task<NameAmUnexpectedKind> Kind(Func<Task> call) => (await Assert.ThrowsAsync<NameAmUnexpectedReplyException>(call)).Kind;

        // The read keeps only the one readable record. The add that follows must throw
        // UnreadableZone, and the check below confirms that no PUT was sent.
        Assert.Single((await plugin.GetDnsRecordsAsync(new(Key, domain), None)).Value!);
        Assert.Equal(NameAmUnexpectedKind.UnreadableZone, await Kind(() => plugin.AddDnsRecordAsync(
            new(Key, domain, new(null, RegistrarDnsRecordType.Txt, "@", "new", 60, null)), None)));
        Assert.Equal(NameAmUnexpectedKind.UnreadableDnssec, await Kind(() => plugin.GetDnssecAsync(new(Key, domain), None)));
        Assert.Equal(NameAmUnexpectedKind.UnreadableWhois, await Kind(() => plugin.GetWhoisAsync(new(Key, "x.am"), None)));
        Assert.DoesNotContain(script.Sent, sent => sent.StartsWith("PUT"));
        // An HTML body and a JSON object without docs are both NotApi. A balance given as a string
        // is not read as a number.
        Assert.Equal(NameAmUnexpectedKind.NotApi, await Kind(() => Build(new(_ => Json("<html></html>"))).GetBalanceAsync(new(Key), None)));
        Assert.Equal(NameAmUnexpectedKind.NotApi, await Kind(() => Build(new(_ => Json("""{"items":[]}"""))).ListDomainsAsync(new(Key, null), None)));
        Assert.Equal(NameAmUnexpectedKind.UnreadableBalance,
            await Kind(() => Build(new(_ => Json("""{"balance":"10","currency":"AMD"}"""))).GetBalanceAsync(new(Key), None)));
    }

    [Fact]
    public async Task Products_and_pages_are_read_from_what_they_do_state()
    {
        // ".AM" is expected to read as am, and "REGISTER" as a register plan priced 100. The gift
        // plan is expected to be ignored and the renew plan with a text duration dropped, which
        // leaves Renew empty. The entry without a tld is also expected to be skipped, so only one
        // pricing remains.
        var products = new Scripted(_ => Json("""
            [{"tld":".AM","plans":[{"behavior":"REGISTER","duration":1,"currentPrice":100},{"behavior":"gift","duration":1,"currentPrice":1},
              {"behavior":"renew","duration":"one","currentPrice":1}]},{"plans":[]}]
            """));
        // This page has no hasNextPage member, only totalPages 2, and NextCursor is expected to be
        // "2".
        var counted = new Scripted(_ => Json($$"""{"docs":[{{Row}}],"totalPages":2}"""));

        var pricing = Assert.Single((await Build(products).GetTldPricingAsync(new(Key), None)).Value!);
        var page = (await Build(counted).ListDomainsAsync(new(Key, null), None)).Value!;

        Assert.Equal("am", pricing.Tld);
        Assert.Equal(100m, Assert.Single(pricing.Register).Value);
        Assert.Empty(pricing.Renew);
        Assert.Equal("2", page.NextCursor);
    }

    [Fact]
    public async Task An_add_the_zone_holds_exactly_sends_nothing()
    {
        // The zone already holds this exact record. The add is expected to report Done after only
        // the list read.
        var script = Script(HttpStatusCode.OK, "{}", Row);

        var result = await Build(script).AddDnsRecordAsync(
            new(Key, Domain("x.am"), new(null, RegistrarDnsRecordType.A, "@", "192.0.2.1", 60, null)), None);

        Assert.Equal(ResultOutcome.Done, result.Outcome);
        Assert.Equal(["GET /client/domains?page=1"], script.Sent);
    }
}
