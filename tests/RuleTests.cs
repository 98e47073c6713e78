/*
 * Pins down the edge cases the jobs depend on: how availability tells names apart, how an order
 * for a name already held is answered, how API refusals map to reasons, how renewal compares
 * expiries, how zone edits match records, and how a domain outside the account is reported. Each
 * test runs against a freshly seeded server from AgainstApi, so balances and rows always start
 * from the same seed.
 */
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Registrar;
using Hostpanel.Sdk.Plugins.Results;
using static NameAm.Tests.Panel;

namespace NameAm.Tests;

/// <summary>The rules the jobs rest on, where the API stand-in's state shows them.</summary>
public sealed class RuleTests : AgainstApi
{
    [Fact]
    public async Task Availability_tells_taken_premium_invalid_and_not_offered_apart()
    {
        // The helper returns only the availability value, so each case compares the whole record,
        // Reason included.
        async Task<RegistrarAvailability> Check(string name) =>
            (await Plugin.CheckAvailabilityAsync(new(Account, name), None)).Value!;

        // A name this account already holds is unavailable, with no reason set.
        Assert.Equal(new RegistrarAvailability(false), await Check("renrelia.am"));
        Assert.Equal(new RegistrarAvailability(false) { Reason = RegistrarAvailabilityReason.Premium }, await Check("vip.am"));
        // A name under this TLD is reported Invalid rather than simply taken.
        Assert.Equal(new RegistrarAvailability(false) { Reason = RegistrarAvailabilityReason.Invalid }, await Check("shop.xn--y9a3aq"));
        // A TLD the registrar does not offer answers plain unavailable with no reason, the same as
        // a taken name.
        Assert.Equal(new RegistrarAvailability(false), await Check("shop.example"));
    }

    [Fact]
    public async Task An_order_for_a_name_the_account_holds_is_already_done_unbought_and_its_settings_placed()
    {
        // cafe.com.am is already in the account, so the order must not buy it again.
        var order = await Plugin.RegisterAsync(Register(Account, "cafe.com.am", privacy: true), None);

        Assert.Equal(ResultOutcome.AlreadyDone, order.Outcome);
        // The expiry is the seeded one and the third field is false.
        Assert.Equal(new RegistrarOrder("cafe.com.am", DateTimeOffset.Parse("2027-09-09T08:00:00Z"), false), order.Value);
        // Privacy is still applied to the held name, as it would be after a real purchase.
        Assert.True((bool)(await RowAsync("cafe.com.am"))!["whoIsPrivacyStatus"]!);
        // The balance is the untouched 50000, confirming no charge was made.
        Assert.Equal(50000m, (await Plugin.GetBalanceAsync(new(Account), None)).Value!.Amount);
    }

    [Fact]
    public async Task Orders_the_api_refuses_keep_their_own_reasons()
    {
        var taken = await Plugin.RegisterAsync(Register(Account, "taken.am"), None);
        var wrongCode = await Plugin.TransferAsync(Transfer(Account, "moving.am", "GUESS"), None);
        var unknown = await Plugin.TransferAsync(Transfer(Account, "nobody-holds.am", "CODE"), None);
        // Each two-year order draws down the seeded balance; the first is not checked, the second
        // succeeds, and too little is left for the third.
        await Plugin.RegisterAsync(Register(Account, "first.am", years: 2), None);
        var poor = await Plugin.RegisterAsync(Register(Account, "second.am", years: 2), None);
        var poorer = await Plugin.RegisterAsync(Register(Account, "third.am", years: 2), None);

        Assert.Equal(RegistrarRefusalReason.RegistrarUnavailable, taken.Reason);
        // A wrong transfer code maps only to the generic Fault reason.
        Assert.Equal(RegistrarRefusalReason.Fault, wrongCode.Reason);
        // A transfer of a name no one holds maps to TransferUnavailable.
        Assert.Equal(RegistrarRefusalReason.TransferUnavailable, unknown.Reason);
        Assert.Equal(ResultOutcome.Done, poor.Outcome);
        Assert.Equal(RegistrarRefusalReason.InsufficientFunds, poorer.Reason);
    }

    [Fact]
    public async Task Renewal_measures_the_listed_expiry_against_the_hosts()
    {
        // The listed expiry is one year before the API's 2027 expiry, so the plugin reports the
        // renewal already done and pays nothing.
        var already = await Plugin.RenewAsync(
            new(Account, Domain("renrelia.am"), 1, DateTimeOffset.Parse("2026-06-01T09:30:00Z")), None);
        await Plugin.TransferAsync(Transfer(Account, "moving.am", "MOVE-7731"), None);
        // moving.am is pending after the transfer and its expiry cannot be measured against the
        // listed one, so renewal is refused as DomainInvalid.
        var unmeasurable = await Plugin.RenewAsync(new(Account, Domain("moving.am"), 1, DateTimeOffset.UtcNow), None);
        // A name outside the account is NotFound even with no listed expiry.
        var elsewhere = await Plugin.RenewAsync(new(Account, Domain("taken.am"), 1, null), None);

        Assert.Equal(new RegistrarOrder("renrelia.am", DateTimeOffset.Parse("2027-06-01T09:30:00Z"), false), already.Value);
        Assert.Equal(RegistrarRefusalReason.DomainInvalid, unmeasurable.Reason);
        Assert.Equal(ResultOutcome.NotFound, elsewhere.Outcome);
        // Exactly one 12000 charge has been taken from 50000; neither the refused renewal nor the
        // already-done renewal adds another.
        Assert.Equal(50000m - 12000m, (await Plugin.GetBalanceAsync(new(Account), None)).Value!.Amount);
    }

    [Fact]
    public async Task Zone_edits_find_the_record_first_and_keep_the_zone_from_emptying()
    {
        var cafe = Domain("cafe.com.am");
        // In the seed this SPF record is the only readable record in the cafe.com.am zone.
        var spf = new RegistrarDnsRecord(null, RegistrarDnsRecordType.Txt, "@", "v=spf1 -all", 1800, null);
        // The same record with a different value, which the zone does not hold.
        var missing = spf with { Value = "v=spf1 +all" };

        var changeMissing = await Plugin.UpdateDnsRecordAsync(new(Account, cafe, missing, spf), None);
        var deleteMissing = await Plugin.DeleteDnsRecordAsync(new(Account, cafe, missing), None);
        // Deleting the only record would empty the zone, and the plugin refuses that as
        // DomainInvalid.
        var deleteLast = await Plugin.DeleteDnsRecordAsync(new(Account, cafe, spf), None);
        // A record that differs from a held one only in TTL replaces it rather than adding a
        // second, as the final list shows.
        var retimed = await Plugin.AddDnsRecordAsync(new(Account, cafe, spf with { Ttl = 60 }), None);

        Assert.Equal(ResultOutcome.NotFound, changeMissing.Outcome);
        Assert.Equal(ResultOutcome.NotFound, deleteMissing.Outcome);
        Assert.Equal(RegistrarRefusalReason.DomainInvalid, deleteLast.Reason);
        Assert.Equal(ResultOutcome.Done, retimed.Outcome);
        Assert.Equal([spf with { Ttl = 60 }], (await Plugin.GetDnsRecordsAsync(new(Account, cafe), None)).Value!);
    }

    [Fact]
    public async Task A_domain_the_account_does_not_hold_is_not_found()
    {
        // taken.am exists in the API but not in this account, so each job on it must answer
        // NotFound.
        var context = new RegistrarDomainContext(Account, Domain("taken.am"));

        Assert.Equal(ResultOutcome.NotFound, (await Plugin.GetEppCodeAsync(context, None)).Outcome);
        Assert.Equal(ResultOutcome.NotFound, (await Plugin.SetAutoRenewAsync(new(Account, context.Domain, true), None)).Outcome);
        Assert.Equal(ResultOutcome.NotFound, (await Plugin.GetContactAsync(context, None)).Outcome);
        Assert.Equal(ResultOutcome.NotFound, (await Plugin.CheckDomainActiveAsync(context, None)).Outcome);
    }
}
