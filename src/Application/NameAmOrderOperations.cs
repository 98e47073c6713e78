/*
 * Turns the host's registrar requests (availability, registration, transfer, renewal, activity
 * check and TLD pricing) into Name.am session calls and maps the replies back to host results.
 * Each public method first checks its input locally and refuses without opening a session. Only
 * then does it hand a lambda to the shared runner. Registration and transfer both go through
 * PlaceAsync. It looks the domain up, buys it, reads the listing again after most refusals, and
 * finally ApplySettingsAsync applies any follow-up switches. Renewal has no expiry in its reply,
 * so it compares the listed expiry with the host's before and after buying. The class keeps no
 * state of its own beyond the injected runner and logger.
 */
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Results;
using Renrelia.Hostpanel.Plugins.NameAm.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.NameAm.Domain;
using Renrelia.Hostpanel.Plugins.NameAm.Domain.Enums;
using Hostpanel.Sdk.Plugins.Registrar;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.NameAm.Application;

/// <summary>
/// The purchases, the renewals and the reads around them: availability,
/// whether a domain is active, and the pricing of each TLD.
/// </summary>
internal sealed class NameAmOrderOperations(NameAmSessionRunner runner, ILogger logger)
{
    /// <summary>
    /// Answers with an InvalidDomainName refusal when the name does not parse; otherwise the
    /// registry's reply is mapped by ToRegistrar, which also turns premium names away.
    /// </summary>
    public async Task<ValueResult<RegistrarAvailability, RegistrarRefusalReason>> CheckAvailabilityAsync(
        RegistrarAvailabilityContext context, CancellationToken ct)
    {
        var name = NameAmDomainName.Parse(context.DomainName);
        if (name is null)
        {
            return ValueResult<RegistrarAvailability, RegistrarRefusalReason>.Refused(RegistrarRefusalReason.InvalidDomainName);
        }

        return await runner.RunAsync(
            context.Connection,
            async session => ValueResult<RegistrarAvailability, RegistrarRefusalReason>.Done(
                ToRegistrar(await session.CheckAvailabilityAsync(name, ct))),
            ValueResult<RegistrarAvailability, RegistrarRefusalReason>.Refused,
            ct);
    }

    /// <summary>
    /// Checks run in a fixed order (name, extended attributes, contacts, year count), and the first
    /// failure returns before any session is opened, so nothing is bought on bad input.
    /// </summary>
    public async Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> RegisterAsync(
        RegistrarRegisterContext context, CancellationToken ct)
    {
        var name = NameAmDomainName.Parse(context.DomainName);
        if (name is null)
        {
            return ValueResult<RegistrarOrder, RegistrarRefusalReason>.Refused(RegistrarRefusalReason.InvalidDomainName);
        }

        // Extended attributes cannot be sent with the order, so the request is refused rather than
        // ordered without them.
        if (NameAmUnsupportedInput.AsksForExtendedAttributes(context.ExtendedAttributes))
        {
            logger.LogWarning("A registration carries extended attributes; nothing was ordered.");
            return ValueResult<RegistrarOrder, RegistrarRefusalReason>.Refused(RegistrarRefusalReason.DomainInvalid);
        }

        var contact = context.Contact;
        // Both the main contact and every role contact must pass the purchase check; one
        // incomplete role contact refuses the whole registration.
        if (!NameAmContactChecks.IsCompleteForPurchase(contact) || !NameAmContactChecks.AreCompleteForPurchase(context.RoleContacts))
        {
            logger.LogWarning("A contact of a registration is incomplete; nothing was ordered.");
            return ValueResult<RegistrarOrder, RegistrarRefusalReason>.Refused(RegistrarRefusalReason.ContactDetailsRequired);
        }

        // Only a positive year count reaches the purchase; a Years of 0 is refused here rather
        // than sent to the registry.
        if (context.Years < 1)
        {
            return ValueResult<RegistrarOrder, RegistrarRefusalReason>.Refused(RegistrarRefusalReason.DomainInvalid);
        }

        // Copies the nameservers into a list once, before the session lambda runs.
        IReadOnlyList<string> nameservers = [.. context.Nameservers];
        var purchase = new NameAmPurchase(
            NameAmPurchaseKind.Registration,
            name,
            context.Years,
            contact,
            context.RoleContacts,
            TransferCode: null,
            nameservers);
        // WHOIS privacy is applied right after the order rather than on the
        // order form.
        var settings = context.WhoisPrivacy ? NameAmDomainChange.ForWhoisPrivacy(true) : null;

        // RegistrarUnavailable is the reason PlaceAsync falls back to when a refused outcome has
        // no more specific mapping.
        return await runner.RunAsync(
            context.Connection,
            session => PlaceAsync(session, purchase, RegistrarRefusalReason.RegistrarUnavailable, settings, ct),
            ValueResult<RegistrarOrder, RegistrarRefusalReason>.Refused,
            ct);
    }

    /// <summary>
    /// Orders the transfer, carrying the authorisation code.
    /// </summary>
    /// <remarks>
    /// Nameservers stay the losing registrar's until the transfer completes, so
    /// none are sent. WHOIS privacy is not turned on here: a setting the plugin
    /// cannot place is refused rather than dropped.
    /// </remarks>
    public async Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> TransferAsync(
        RegistrarTransferContext context, CancellationToken ct)
    {
        var name = NameAmDomainName.Parse(context.DomainName);
        if (name is null)
        {
            return ValueResult<RegistrarOrder, RegistrarRefusalReason>.Refused(RegistrarRefusalReason.InvalidDomainName);
        }

        // A code made only of whitespace counts as missing, the same as null or empty.
        if (string.IsNullOrWhiteSpace(context.EppCode))
        {
            return ValueResult<RegistrarOrder, RegistrarRefusalReason>.Refused(RegistrarRefusalReason.EppCodeRequired);
        }

        if (context.WhoisPrivacy)
        {
            logger.LogWarning("A transfer asks for WHOIS privacy; nothing was ordered.");
            return ValueResult<RegistrarOrder, RegistrarRefusalReason>.Refused(RegistrarRefusalReason.DomainInvalid);
        }

        if (NameAmUnsupportedInput.AsksForExtendedAttributes(context.ExtendedAttributes))
        {
            logger.LogWarning("A transfer carries extended attributes; nothing was ordered.");
            return ValueResult<RegistrarOrder, RegistrarRefusalReason>.Refused(RegistrarRefusalReason.DomainInvalid);
        }

        var contact = context.Contact;
        if (!NameAmContactChecks.IsCompleteForPurchase(contact) || !NameAmContactChecks.AreCompleteForPurchase(context.RoleContacts))
        {
            logger.LogWarning("A contact of a transfer is incomplete; nothing was ordered.");
            return ValueResult<RegistrarOrder, RegistrarRefusalReason>.Refused(RegistrarRefusalReason.ContactDetailsRequired);
        }

        // The term comes from the fixed TransferTermYears constant; the context carries no year
        // count for a transfer.
        var purchase = new NameAmPurchase(
            NameAmPurchaseKind.Transfer,
            name,
            Years: NameAmPurchase.TransferTermYears,
            contact,
            context.RoleContacts,
            context.EppCode,
            []);

        // No settings are passed, so ApplySettingsAsync hands back the placed result unchanged;
        // TransferUnavailable is the fallback refusal reason.
        return await runner.RunAsync(
            context.Connection,
            session => PlaceAsync(session, purchase, RegistrarRefusalReason.TransferUnavailable, null, ct),
            ValueResult<RegistrarOrder, RegistrarRefusalReason>.Refused,
            ct);
    }

    public async Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> RenewAsync(
        RegistrarRenewContext context, CancellationToken ct)
    {
        // Unlike registration and transfer, an unparseable name here answers NotFound rather than
        // an InvalidDomainName refusal.
        var name = NameAmDomainName.Parse(context.Domain.Name);
        if (name is null)
        {
            return ValueResult<RegistrarOrder, RegistrarRefusalReason>.NotFound();
        }

        if (context.Years < 1)
        {
            // A zero or negative year count would record a renewal that never
            // happened.
            return ValueResult<RegistrarOrder, RegistrarRefusalReason>.Refused(RegistrarRefusalReason.DomainInvalid);
        }

        var purchase = new NameAmPurchase(
            NameAmPurchaseKind.Renewal,
            name,
            context.Years,
            Contact: null,
            RegistrarRoleContacts.None,
            TransferCode: null,
            []);

        return await runner.RunAsync(
            context.Connection,
            async session =>
            {
                // The reply names no expiry and no status, so a renewal is checked
                // against the listing: read before, then compared after.
                var before = await session.FindDomainAsync(name, ct);
                if (before is null)
                {
                    // A domain missing from the listing is answered NotFound and no purchase is
                    // attempted.
                    return ValueResult<RegistrarOrder, RegistrarRefusalReason>.NotFound();
                }

                // If the host has no current expiry at all, this check passes and IsAlreadyRenewed
                // is always false, so the purchase goes ahead with no before-and-after comparison.
                if (HoldsExpiryTheListLacks(context, before))
                {
                    logger.LogWarning("A renewal cannot be checked against a list with no expiry; nothing was bought.");
                    return ValueResult<RegistrarOrder, RegistrarRefusalReason>.Refused(
                        RegistrarRefusalReason.DomainInvalid);
                }

                // Already through: answered before the purchase is made.
                if (IsAlreadyRenewed(context, before))
                {
                    // Answered AlreadyDone with the listed expiry, so a repeated call after a
                    // renewal that went through does not buy a second term.
                    return AlreadyRenewed(name.Full, before);
                }

                var outcome = await session.PurchaseAsync(purchase, ct);
                if (outcome is NameAmWriteOutcome.Accepted)
                {
                    // The reply carries no expiry, so the order is reported done and not pending,
                    // with ExpiresAt left null.
                    return ValueResult<RegistrarOrder, RegistrarRefusalReason>.Done(
                        new RegistrarOrder(name.Full, ExpiresAt: null, IsPending: false));
                }

                // After these two refusals the listing decides, because the
                // refusal's own reason is the one the registry never states.
                if (outcome is NameAmWriteOutcome.DomainUnavailable or NameAmWriteOutcome.Declined)
                {
                    // A second listing read; a missing domain, or an expiry still short of the
                    // target, falls through to the mapped refusal below.
                    var after = await session.FindDomainAsync(name, ct);
                    if (after is not null && IsAlreadyRenewed(context, after))
                    {
                        logger.LogWarning("Name.am refused a renewal but the listed expiry shows it went through; it is done.");
                        return AlreadyRenewed(name.Full, after);
                    }
                }

                // Every other outcome, and a refusal the listing does not contradict, is mapped to
                // a refusal reason with RegistrarUnavailable as the fallback.
                return ValueResult<RegistrarOrder, RegistrarRefusalReason>.Refused(
                    NameAmOutcomes.ReasonForPurchase(outcome, RegistrarRefusalReason.RegistrarUnavailable));
            },
            ValueResult<RegistrarOrder, RegistrarRefusalReason>.Refused,
            ct);
    }

    public async Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> CheckDomainActiveAsync(
        RegistrarDomainContext context, CancellationToken ct)
    {
        // NotFound rather than Pending, so the host recognises the domain being
        // gone.
        return await runner.RunOnDomainAsync(
            context.Connection,
            context.Domain.Name,
            async (session, name) =>
            {
                // Runs through RunOnDomainAsync, which takes the raw name string, and passes
                // NotFound as a separate factory alongside Refused.
                var domain = await session.FindDomainAsync(name, ct);
                if (domain is null)
                {
                    return ValueResult<RegistrarOrder, RegistrarRefusalReason>.NotFound();
                }

                // The order keeps the host's own name string, and it counts as pending exactly
                // while the listing says the domain is not active.
                return ValueResult<RegistrarOrder, RegistrarRefusalReason>.Done(
                    new RegistrarOrder(context.Domain.Name, domain.ExpiresAt, IsPending: !domain.IsActive));
            },
            ValueResult<RegistrarOrder, RegistrarRefusalReason>.Refused,
            ValueResult<RegistrarOrder, RegistrarRefusalReason>.NotFound,
            ct);
    }

    public async Task<ValueResult<IReadOnlyList<RegistrarTldPricing>, RegistrarRefusalReason>> GetTldPricingAsync(
        RegistrarPricingContext context, CancellationToken ct)
    {
        return await runner.RunAsync(
            context.Connection,
            async session =>
            {
                // Products whose ToPrices gives null are dropped by OfType, so a TLD without
                // usable prices is left out. An empty product list gives a Done result with an
                // empty list.
                var products = await session.GetProductsAsync(ct);
                var prices = products.Select(product => product.ToPrices()).OfType<NameAmTldPrices>();
                // Builds the list before returning, so the lazy Select chain runs inside the
                // session rather than after it ends.
                List<RegistrarTldPricing> pricing = [.. prices.Select(ToRegistrar)];
                return ValueResult<IReadOnlyList<RegistrarTldPricing>, RegistrarRefusalReason>.Done(pricing);
            },
            ValueResult<IReadOnlyList<RegistrarTldPricing>, RegistrarRefusalReason>.Refused,
            ct);
    }

    /// <summary>
    /// Places the order, answering it as already done while the account already
    /// holds the domain, and then applies the requested settings.
    /// </summary>
    private async Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> PlaceAsync(
        INameAmSession session,
        NameAmPurchase purchase,
        RegistrarRefusalReason unavailable,
        NameAmDomainChange? settings,
        CancellationToken ct)
    {
        var name = purchase.Domain.Full;
        // Looking the domain up before buying makes a repeated call safe. A domain already held is
        // answered AlreadyDone, and its settings are applied again.
        var held = await session.FindDomainAsync(purchase.Domain, ct);
        if (held is not null)
        {
            var already = ValueResult<RegistrarOrder, RegistrarRefusalReason>.AlreadyDone(HeldOrder(name, held));
            return await ApplySettingsAsync(session, purchase.Domain, settings, already, ct);
        }

        var outcome = await session.PurchaseAsync(purchase, ct);
        if (outcome is NameAmWriteOutcome.Accepted)
        {
            // A fresh order is reported pending with no expiry, because the purchase reply carries
            // neither.
            var placed = ValueResult<RegistrarOrder, RegistrarRefusalReason>.Done(
                new RegistrarOrder(name, ExpiresAt: null, IsPending: true));
            return await ApplySettingsAsync(session, purchase.Domain, settings, placed, ct);
        }

        // Any refusal but a lack of funds or of authority is checked against the
        // listing, because the refusal's own reason is the one the registry never
        // states.
        if (outcome is not (NameAmWriteOutcome.InsufficientFunds or NameAmWriteOutcome.NotAuthorised))
        {
            var landed = await session.FindDomainAsync(purchase.Domain, ct);
            if (landed is not null)
            {
                logger.LogWarning("Name.am refused an order but the account already holds the domain; it counts as placed.");
                var alreadyLanded = ValueResult<RegistrarOrder, RegistrarRefusalReason>.AlreadyDone(HeldOrder(name, landed));
                return await ApplySettingsAsync(session, purchase.Domain, settings, alreadyLanded, ct);
            }
        }

        // The caller's unavailable reason is what NameAmOutcomes.ReasonForPurchase receives as its
        // fallback, so registration and transfer can refuse with different reasons for the same
        // outcome.
        return ValueResult<RegistrarOrder, RegistrarRefusalReason>.Refused(NameAmOutcomes.ReasonForPurchase(outcome, unavailable));
    }

    /// <summary>
    /// Returns the given result untouched when there are no settings or the update is accepted. A
    /// rejected update does not become a refusal; it throws instead.
    /// </summary>
    private async Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> ApplySettingsAsync(
        INameAmSession session,
        NameAmDomainName domain,
        NameAmDomainChange? settings,
        ValueResult<RegistrarOrder, RegistrarRefusalReason> placed,
        CancellationToken ct)
    {
        if (settings is null)
        {
            return placed;
        }

        var applied = await session.UpdateDomainAsync(domain, settings, ct);
        if (applied is NameAmWriteOutcome.Accepted)
        {
            return placed;
        }

        // Not refused to the host: the order stands, and a repeated call finds
        // the domain held and applies the settings again.
        logger.LogWarning("Name.am took the order but not the switches that came with it; the host repeats the call.");
        // The exception leaves the session lambda and reaches the runner instead of a result being
        // returned.
        throw new NameAmUnexpectedReplyException(NameAmUnexpectedKind.SettingsNotApplied);
    }

    private static RegistrarOrder HeldOrder(string name, NameAmDomain held)
    {
        // Pending while the listing reports the domain inactive; the expiry is whatever the
        // listing holds, possibly null.
        return new RegistrarOrder(name, held.ExpiresAt, IsPending: !held.IsActive);
    }

    /// <summary>
    /// Whether the host knows the current expiry while the listing carries none,
    /// which leaves a renewal no way to be measured.
    /// </summary>
    private static bool HoldsExpiryTheListLacks(RegistrarRenewContext context, NameAmDomain domain)
    {
        return context.CurrentExpiresAt is not null && domain.ExpiresAt is null;
    }

    private static bool IsAlreadyRenewed(RegistrarRenewContext context, NameAmDomain domain)
    {
        // Needs both expiries. With a host expiry E and Years 2, a listed expiry at or after E
        // plus two years counts as renewed. Anything earlier, or either expiry missing, does not.
        return context.CurrentExpiresAt is { } before
            && domain.ExpiresAt is { } after
            && after >= before.AddYears(context.Years);
    }

    private static ValueResult<RegistrarOrder, RegistrarRefusalReason> AlreadyRenewed(
        string name, NameAmDomain domain)
    {
        // Reported not pending, carrying the listed expiry rather than one computed from the year
        // count.
        return ValueResult<RegistrarOrder, RegistrarRefusalReason>.AlreadyDone(
            new RegistrarOrder(name, domain.ExpiresAt, IsPending: false));
    }

    private static RegistrarAvailability ToRegistrar(NameAmAvailability availability)
    {
        // Validity is checked first, so a name flagged invalid is unavailable with reason Invalid
        // even if the reply also marks it available.
        if (!availability.IsValid)
        {
            return new RegistrarAvailability(IsAvailable: false)
            {
                Reason = RegistrarAvailabilityReason.Invalid
            };
        }

        if (availability.IsAvailable && availability.IsPremium)
        {
            return new RegistrarAvailability(IsAvailable: false)
            {
                // A premium name is not sold at the standard list price, so it is
                // not offered as available.
                Reason = RegistrarAvailabilityReason.Premium
            };
        }

        // The remaining cases pass the registry's availability through with no reason set,
        // including a premium name that is not available.
        return new RegistrarAvailability(availability.IsAvailable);
    }

    private static RegistrarTldPricing ToRegistrar(NameAmTldPrices prices)
    {
        // The currency is a static on NameAmTldPrices, so every TLD row carries the same currency.
        return new RegistrarTldPricing(prices.Tld, NameAmTldPrices.Currency, prices.Register, prices.Transfer, prices.Renew);
    }
}
