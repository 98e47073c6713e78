/*
 * Runs each registrar job of the plugin once against a live test API server, calling the plugin
 * the way the panel does. Each test checks the returned result and, where the job changes state,
 * reads the effect back through RowAsync or a second plugin call. xUnit makes a new class instance
 * per test, and AgainstApi starts a freshly seeded server for each one, so tests share no state
 * and can run in any order. Expected figures such as the 50000 AMD balance and the 2027-06-01
 * expiry come from that seed.
 */
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Registrar;
using Hostpanel.Sdk.Plugins.Results;
using static NameAm.Tests.Panel;

namespace NameAm.Tests;

/// <summary>One test a job, from the panel's call through the plugin to the API stand-in and back.</summary>
public sealed class JobTests : AgainstApi
{
    [Fact]
    public async Task Availability_answers_from_the_names_held()
    {
        // armenia-books.am is absent from the seed and taken.am is present, so one answer must be
        // free and the other taken.
        var free = await Plugin.CheckAvailabilityAsync(new(Account, "armenia-books.am"), None);
        var taken = await Plugin.CheckAvailabilityAsync(new(Account, "taken.am"), None);

        Assert.True(free.Value!.IsAvailable);
        Assert.False(taken.Value!.IsAvailable);
    }

    [Fact]
    public async Task Registration_buys_the_name_and_then_turns_on_whois_privacy()
    {
        // Registering with privacy true needs the purchase and then the privacy switch; the row
        // read below shows both took effect.
        var order = await Plugin.RegisterAsync(Register(Account, "armenia-books.am", privacy: true), None);

        Assert.Equal(ResultOutcome.Done, order.Outcome);
        var row = await RowAsync("armenia-books.am");
        // The API keeps privacy under whoIsPrivacyStatus; if the field were missing the cast would
        // throw and fail the test too.
        Assert.True((bool)row!["whoIsPrivacyStatus"]!);
        // The nameserver is the Register helper's single default, so this shows the order carried
        // it through.
        Assert.Equal("ns1.renrelia.am", (string?)row["nameServers"]![0]!["hostname"]);
        // One year costs 12000 out of the seeded 50000, so the balance must now read 38000.
        Assert.Equal(50000m - 12000m, (await Plugin.GetBalanceAsync(new(Account), None)).Value!.Amount);
    }

    [Fact]
    public async Task Transfer_in_with_the_right_code_brings_the_name_in_pending()
    {
        // MOVE-7731 is the code the seed expects for moving.am; a wrong code is refused, as
        // RuleTests checks.
        var order = await Plugin.TransferAsync(Transfer(Account, "moving.am", "MOVE-7731"), None);

        Assert.Equal(ResultOutcome.Done, order.Outcome);
        // A transfer does not finish at once: the name arrives with status pending, not active.
        Assert.Equal("pending", (string?)(await RowAsync("moving.am"))!["status"]);
    }

    [Fact]
    public async Task Renewal_moves_the_expiry_on()
    {
        // The listed expiry must equal the API's; otherwise the plugin answers already done or
        // refuses, as RuleTests shows.
        var expiry = DateTimeOffset.Parse("2027-06-01T09:30:00Z");

        var order = await Plugin.RenewAsync(new(Account, Domain("renrelia.am"), 1, expiry), None);

        Assert.Equal(ResultOutcome.Done, order.Outcome);
        // One year on from 2027-06-01 09:30 UTC gives 2028-06-01 09:30:00, in the API's
        // space-separated form with no zone.
        Assert.Equal("2028-06-01 09:30:00", (string?)(await RowAsync("renrelia.am"))!["expiration"]);
    }

    [Fact]
    public async Task A_held_active_domain_is_reported_active_with_its_expiry()
    {
        var order = await Plugin.CheckDomainActiveAsync(new(Account, Domain("renrelia.am")), None);

        Assert.False(order.Value!.IsPending);
        // DateTimeOffset equality compares instants, so ExpiresAt passes whatever offset it
        // carries, provided the moment matches.
        Assert.Equal(DateTimeOffset.Parse("2027-06-01T09:30:00Z"), order.Value.ExpiresAt);
    }

    [Fact]
    public async Task Cancelling_a_transfer_is_not_supported()
    {
        var result = await Plugin.CancelTransferAsync(new(Account, Domain("moving.am")), None);

        // NotSupported is an outcome, not a refusal reason, so Outcome is checked rather than
        // Reason.
        Assert.Equal(ResultOutcome.NotSupported, result.Outcome);
    }

    [Fact]
    public async Task Releasing_for_transfer_out_lifts_the_lock_so_the_code_is_given()
    {
        // hostpanel.am starts locked in the seed; releasing it must clear transferLock on the row.
        var result = await Plugin.InitiateOutgoingTransferAsync(new(Account, Domain("hostpanel.am")), None);

        Assert.Equal(ResultOutcome.Done, result.Outcome);
        Assert.False((bool)(await RowAsync("hostpanel.am"))!["transferLock"]!);
    }

    [Fact]
    public async Task The_transfer_code_is_given_while_unlocked_and_refused_while_locked()
    {
        var unlocked = await Plugin.GetEppCodeAsync(new(Account, Domain("renrelia.am")), None);
        // The same lookup against the locked domain must refuse with DomainUnavailable rather than
        // return a code.
        var locked = await Plugin.GetEppCodeAsync(new(Account, Domain("hostpanel.am")), None);

        // Only presence is checked, so the test does not depend on the seeded code's value.
        Assert.False(string.IsNullOrEmpty(unlocked.Value!.Code));
        Assert.Equal(RegistrarRefusalReason.DomainUnavailable, locked.Reason);
    }

    [Fact]
    public async Task Nameservers_are_set_in_order()
    {
        // The first entry has surrounding spaces and sorts after the second, so the row must show
        // it trimmed yet still first.
        var result = await Plugin.SetNameserversAsync(
            new(Account, Domain("renrelia.am"), [" ns2.example.am ", "ns1.example.am"]), None);

        Assert.Equal(ResultOutcome.Done, result.Outcome);
        var hosts = (await RowAsync("renrelia.am"))!["nameServers"]!.AsArray().Select(host => (string?)host!["hostname"]);
        Assert.Equal(["ns2.example.am", "ns1.example.am"], hosts);
    }

    [Fact]
    public async Task The_three_switches_reach_the_domain()
    {
        var cafe = Domain("cafe.com.am");
        // The three results go unchecked; the test only requires all three flags to be true on one
        // row afterwards.
        await Plugin.SetAutoRenewAsync(new(Account, cafe, true), None);
        await Plugin.SetWhoisPrivacyAsync(new(Account, cafe, true), None);
        await Plugin.SetRegistrarLockAsync(new(Account, cafe, true), None);

        var row = await RowAsync("cafe.com.am");
        Assert.True((bool)row!["autoRenew"]! && (bool)row["whoIsPrivacyStatus"]! && (bool)row["transferLock"]!);
    }

    [Fact]
    public async Task The_contact_is_read_with_blank_optional_fields_as_null()
    {
        // The seed leaves the second address line blank, and the plugin must map that to null
        // rather than an empty string.
        var contact = await Plugin.GetContactAsync(new(Account, Domain("renrelia.am")), None);

        Assert.Equal("Renrelia LLC", contact.Value!.Organization);
        Assert.Equal("0001", contact.Value.PostalCode);
        Assert.Null(contact.Value.Address2);
    }

    [Fact]
    public async Task A_changed_contact_is_read_back()
    {
        // Clearing Organization checks that a removed optional field survives the round trip;
        // record equality below compares every field.
        var contact = Contact with { FirstName = "Gor", Organization = null };

        var result = await Plugin.SetContactAsync(
            new(Account, Domain("cafe.com.am"), contact, RegistrarRoleContacts.None, NoAttributes), None);

        Assert.Equal(ResultOutcome.Done, result.Outcome);
        // Reading back through GetContactAsync tests the write mapping and the read mapping
        // against each other.
        Assert.Equal(contact, (await Plugin.GetContactAsync(new(Account, Domain("cafe.com.am")), None)).Value);
    }

    [Fact]
    public async Task The_records_are_read_without_the_types_the_panel_lacks()
    {
        // The seeded zone also holds a CAA record, which the panel's type enum lacks, so only A
        // and Mx come back.
        var records = await Plugin.GetDnsRecordsAsync(new(Account, Domain("renrelia.am")), None);

        Assert.Equal([RegistrarDnsRecordType.A, RegistrarDnsRecordType.Mx], records.Value!.Select(record => record.Type));
        // The Mx record sits at index 1 and carries its priority 10 into Priority.
        Assert.Equal(10, records.Value![1].Priority);
    }

    [Fact]
    public async Task An_added_record_joins_the_zone_with_the_default_ttl_at_the_apex()
    {
        // An empty name and a zero TTL are the inputs under test; they must be stored as the apex
        // @ and 1800.
        var result = await Plugin.AddDnsRecordAsync(
            new(Account, Domain("renrelia.am"), new(null, RegistrarDnsRecordType.Txt, "", "hello", 0, null)), None);

        Assert.Equal(ResultOutcome.Done, result.Outcome);
        var records = (await Plugin.GetDnsRecordsAsync(new(Account, Domain("renrelia.am")), None)).Value!;
        Assert.Contains(new RegistrarDnsRecord(null, RegistrarDnsRecordType.Txt, "@", "hello", 1800, null), records);
        // Three means A, Mx and the new TXT; the CAA record is still held back.
        Assert.Equal(3, records.Count);
    }

    [Fact]
    public async Task A_changed_record_replaces_the_old_one_and_the_unread_types_stay()
    {
        // The current record must match the seeded A record field for field, or the update answers
        // NotFound.
        var current = new RegistrarDnsRecord(null, RegistrarDnsRecordType.A, "@", "192.0.2.10", 3600, null);

        var result = await Plugin.UpdateDnsRecordAsync(
            new(Account, Domain("renrelia.am"), current, current with { Value = "192.0.2.99", Ttl = 600 }), None);

        Assert.Equal(ResultOutcome.Done, result.Outcome);
        var records = (await RowAsync("renrelia.am"))!["records"]!.AsArray();
        // The raw row shows that the CAA record the plugin cannot read survived the rewrite in its
        // original position.
        Assert.Equal(["A @ 192.0.2.99 600", "MX @ mail.renrelia.am 3600", "CAA @ 0 issue \"letsencrypt.org\" 3600"],
            records.Select(record => $"{record!["type"]} {record["name"]} {record["content"]} {record["ttl"]}"));
    }

    [Fact]
    public async Task A_deleted_record_leaves_the_zone()
    {
        // Priority 10 is part of the match, just as GetDnsRecordsAsync returns it for this record.
        var mx = new RegistrarDnsRecord(null, RegistrarDnsRecordType.Mx, "@", "mail.renrelia.am", 3600, 10);

        var result = await Plugin.DeleteDnsRecordAsync(new(Account, Domain("renrelia.am"), mx), None);

        Assert.Equal(ResultOutcome.Done, result.Outcome);
        Assert.DoesNotContain(mx, (await Plugin.GetDnsRecordsAsync(new(Account, Domain("renrelia.am")), None)).Value!);
    }

    [Fact]
    public async Task Pricing_lists_each_offered_tld_in_amd()
    {
        var pricing = (await Plugin.GetTldPricingAsync(new(Account), None)).Value!;

        // TLDs come back in the API's listing order, am before com.am.
        Assert.Equal(["am", "com.am"], pricing.Select(tld => tld.Tld));
        Assert.Equal(23000m, pricing[0].Register[2]);
        Assert.Equal("AMD", pricing[1].Currency);
    }

    [Fact]
    public async Task The_domain_list_pages_until_no_cursor_is_left()
    {
        // A null cursor asks for the first page; the returned NextCursor is passed straight back
        // to get the next page.
        var first = (await Plugin.ListDomainsAsync(new(Account, null), None)).Value!;
        var second = (await Plugin.ListDomainsAsync(new(Account, first.NextCursor), None)).Value!;

        Assert.Equal(["renrelia.am", "hostpanel.am"], first.Domains.Select(listed => listed.Domain.Name));
        Assert.Equal("cafe.com.am", Assert.Single(second.Domains).Domain.Name);
        // A null NextCursor after the last page is the signal to stop paging.
        Assert.Null(second.NextCursor);
    }

    [Fact]
    public async Task The_balance_is_the_accounts()
    {
        var balance = await Plugin.GetBalanceAsync(new(Account), None);

        // Currency and amount are compared together against the untouched seed, since this test
        // places no order.
        Assert.Equal(new RegistrarBalance("AMD", 50000m), balance.Value);
    }

    [Fact]
    public async Task The_connection_test_signs_in_with_a_password_or_an_api_key()
    {
        var password = await Plugin.TestConnectionAsync(new(Account), None);
        // With no account name and an API key set, the plugin must sign in by key.
        var key = await Plugin.TestConnectionAsync(new(Account with { AccountName = null, ApiKey = ApiKey }), None);
        // The email and password stay set here, yet the wrong key still yields Unauthorized, so
        // the key takes precedence over the password.
        var wrong = await Plugin.TestConnectionAsync(new(Account with { ApiKey = "wrong" }), None);

        Assert.Equal(PanelConnectionOutcome.Connected, password.Outcome);
        Assert.Equal(PanelConnectionOutcome.Connected, key.Outcome);
        Assert.Equal(PanelConnectionOutcome.Unauthorized, wrong.Outcome);
    }

    [Fact]
    public async Task Whois_names_the_registrant_and_the_dates()
    {
        var whois = await Plugin.GetWhoisAsync(new(Account, "renrelia.am"), None);

        // Registrar name, registrant organization, creation date and expiry are compared as one
        // record.
        Assert.Equal(
            new RegistrarWhois("Name.am", "Renrelia LLC", DateTimeOffset.Parse("2021-06-01T09:30:00Z"), DateTimeOffset.Parse("2027-06-01T09:30:00Z")),
            whois.Value);
    }

    [Fact]
    public async Task Dnssec_is_read_and_replaced()
    {
        var ds = new RegistrarDsRecord(40412, 13, 2, "6A3C2F0E1D9B8A7C");
        var context = new RegistrarDomainContext(Account, Domain("renrelia.am"));
        // Before any change the seed holds exactly one DS record, with key tag 2371.
        Assert.Equal(2371, Assert.Single((await Plugin.GetDnssecAsync(context, None)).Value!).KeyTag);

        var result = await Plugin.SetDnssecAsync(new(Account, Domain("renrelia.am"), [ds]), None);

        Assert.Equal(ResultOutcome.Done, result.Outcome);
        // Afterwards only the new record remains, so setting DNSSEC replaces the set rather than
        // adding to it.
        Assert.Equal([ds], (await Plugin.GetDnssecAsync(context, None)).Value!);
    }

    [Fact]
    public async Task The_status_comes_from_the_plugins_own_settings()
    {
        // Without an email, with the API key in the password setting, the status must report a key
        // sign-in.
        var withKey = Build(new() { ["password"] = ApiKey, ["api_url"] = Url });
        var wrong = Build(new() { ["email"] = Email, ["password"] = "wrong", ["api_url"] = Url });
        var empty = Build([]);

        // Plugin was built from email and password in InitializeAsync, so it reports the password
        // sign-in.
        Assert.Equal(new(PluginHealth.Healthy, "status.connectedWithPassword"), await Plugin.GetStatusAsync(None));
        Assert.Equal(new(PluginHealth.Healthy, "status.connectedWithApiKey"), await withKey.GetStatusAsync(None));
        Assert.Equal(new(PluginHealth.Error, "status.accessDenied"), await wrong.GetStatusAsync(None));
        Assert.Equal(new(PluginHealth.Error, "status.notConfigured"), await empty.GetStatusAsync(None));
    }
}
