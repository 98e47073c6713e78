using System.Globalization;
using Renrelia.Hostpanel.Plugins.NameAm.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.NameAm.Domain;
using Renrelia.Hostpanel.Plugins.NameAm.Domain.Enums;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Registrar;
using Hostpanel.Sdk.Plugins.Results;

namespace Renrelia.Hostpanel.Plugins.NameAm.Application;

/// <summary>
/// The domain operations the host reaches through the plugin's capabilities.
/// Each one runs as a single account connection through the
/// <see cref="NameAmSessionRunner"/>, so failures reach the caller as SDK
/// results rather than as exceptions.
/// </summary>
/// <param name="runner">The connection runner these operations share.</param>
internal sealed class NameAmDomainOperations(NameAmSessionRunner runner)
{
    /// <summary>The carrier name the host shows.</summary>
    public const string RegistrarName = "Name.am";

    /// <summary>The first page the domain list reads.</summary>
    private const int FirstPage = 1;

    /// <summary>
    /// Sets the nameservers, which travel in order.
    /// </summary>
    /// <param name="context">The account, the domain, and the values.</param>
    /// <param name="ct">Cancellation.</param>
    /// <returns>An empty success, or one refusal.</returns>
    public async Task<OperationResult<RegistrarRefusalReason>> SetNameserversAsync(
        RegistrarNameserversContext context,
        CancellationToken ct)
    {
        // Refuse an empty list or a blank entry before any connection is made. A blank entry would
        // trim to an empty nameserver.
        if (context.Nameservers.Count == 0 || context.Nameservers.Any(string.IsNullOrWhiteSpace))
        {
            return OperationResult<RegistrarRefusalReason>.Refused(
                RegistrarRefusalReason.IncompleteDetails);
        }

        // This is a trimmed copy, and Select keeps the caller's order, which the nameservers
        // travel in.
        List<string> nameservers = [.. context.Nameservers.Select(nameserver => nameserver.Trim())];
        var change = NameAmDomainChange.ForNameservers(nameservers);
        return await ChangeAsync(
            context.Connection, context.Domain.Name, change,
            RegistrarRefusalReason.IncompleteDetails, ct);
    }

    /// <summary>
    /// Sets the WHOIS privacy flag.
    /// </summary>
    /// <param name="context">The account, the domain, and the flag.</param>
    /// <param name="ct">Cancellation.</param>
    /// <returns>An empty success, or the declined refusal.</returns>
    public async Task<OperationResult<RegistrarRefusalReason>> SetWhoisPrivacyAsync(
        RegistrarFlagContext context,
        CancellationToken ct)
    {
        // Each flag setter reports a rejected change as DomainUnavailable.
        var change = NameAmDomainChange.ForWhoisPrivacy(context.Enabled);
        return await ChangeAsync(
            context.Connection, context.Domain.Name, change,
            RegistrarRefusalReason.DomainUnavailable, ct);
    }

    /// <summary>
    /// Sets the automatic renewal flag.
    /// </summary>
    /// <param name="context">The account, the domain, and the flag.</param>
    /// <param name="ct">Cancellation.</param>
    /// <returns>An empty success, or the declined refusal.</returns>
    public async Task<OperationResult<RegistrarRefusalReason>> SetAutoRenewAsync(
        RegistrarFlagContext context,
        CancellationToken ct)
    {
        var change = NameAmDomainChange.ForAutoRenew(context.Enabled);
        return await ChangeAsync(
            context.Connection, context.Domain.Name, change,
            RegistrarRefusalReason.DomainUnavailable, ct);
    }

    /// <summary>
    /// Sets the transfer lock.
    /// </summary>
    /// <param name="context">The account, the domain, and the flag.</param>
    /// <param name="ct">Cancellation.</param>
    /// <returns>An empty success, or the declined refusal.</returns>
    public async Task<OperationResult<RegistrarRefusalReason>> SetRegistrarLockAsync(
        RegistrarFlagContext context,
        CancellationToken ct)
    {
        var change = NameAmDomainChange.ForTransferLock(context.Enabled);
        return await ChangeAsync(
            context.Connection, context.Domain.Name, change,
            RegistrarRefusalReason.DomainUnavailable, ct);
    }

    /// <summary>
    /// Prepares the domain to leave by releasing its transfer lock.
    /// </summary>
    /// <param name="context">The account and the domain.</param>
    /// <param name="ct">Cancellation.</param>
    /// <returns>An empty success, or the declined refusal.</returns>
    public async Task<OperationResult<RegistrarRefusalReason>> InitiateOutgoingTransferAsync(
        RegistrarDomainContext context,
        CancellationToken ct)
    {
        // Releasing the lock is the whole preparation. A rejection reports TransferNotAllowed
        // rather than the DomainUnavailable that the plain lock setter reports.
        var change = NameAmDomainChange.ForTransferLock(false);
        return await ChangeAsync(
            context.Connection, context.Domain.Name, change,
            RegistrarRefusalReason.TransferNotAllowed, ct);
    }

    /// <summary>
    /// Reads the authorisation code that lets the domain leave.
    /// </summary>
    /// <param name="context">The account and the domain.</param>
    /// <param name="ct">Cancellation.</param>
    /// <returns>The code, or a refusal.</returns>
    public async Task<ValueResult<RegistrarEppCode, RegistrarRefusalReason>> GetEppCodeAsync(
        RegistrarDomainContext context,
        CancellationToken ct) =>
        await runner.RunOnDomainAsync(
            context.Connection, context.Domain.Name,
            async (session, name) =>
            {
                var transferCode = await session.GetTransferCodeAsync(name, ct);
                // An unknown domain is reported as not found. A known domain with a blank code is
                // a refusal, so callers can tell the two apart.
                if (transferCode.Outcome == NameAmLookupOutcome.NotFound)
                {
                    return ValueResult<RegistrarEppCode, RegistrarRefusalReason>.NotFound();
                }

                return string.IsNullOrWhiteSpace(transferCode.Code)
                    ? ValueResult<RegistrarEppCode, RegistrarRefusalReason>.Refused(
                        RegistrarRefusalReason.DomainUnavailable)
                    : ValueResult<RegistrarEppCode, RegistrarRefusalReason>.Done(
                        new RegistrarEppCode(transferCode.Code));
            },
            value => ValueResult<RegistrarEppCode, RegistrarRefusalReason>.Refused(value),
            () => ValueResult<RegistrarEppCode, RegistrarRefusalReason>.NotFound(),
            ct);

    /// <summary>
    /// Reads the holder in contact form.
    /// </summary>
    /// <param name="context">The account and the domain.</param>
    /// <param name="ct">Cancellation.</param>
    /// <returns>The holder, or a refusal.</returns>
    public async Task<ValueResult<RegistrarContact, RegistrarRefusalReason>> GetContactAsync(
        RegistrarDomainContext context,
        CancellationToken ct) =>
        await runner.RunOnDomainAsync(
            context.Connection, context.Domain.Name,
            async (session, name) =>
            {
                var domain = await session.FindDomainAsync(name, ct);
                var registrant = domain?.Registrant;
                // A missing domain and a domain with no holder both come back as not found.
                return registrant is null
                    ? ValueResult<RegistrarContact, RegistrarRefusalReason>.NotFound()
                    : ValueResult<RegistrarContact, RegistrarRefusalReason>.Done(registrant);
            },
            value => ValueResult<RegistrarContact, RegistrarRefusalReason>.Refused(value),
            () => ValueResult<RegistrarContact, RegistrarRefusalReason>.NotFound(),
            ct);

    /// <summary>
    /// Replaces the holder and the role contacts the domain holds with the
    /// ones the caller gave; a request carrying extended attributes is refused.
    /// </summary>
    /// <param name="context">The account, the domain, and the contacts.</param>
    /// <param name="ct">Cancellation.</param>
    /// <returns>An empty success, or a refusal.</returns>
    public async Task<OperationResult<RegistrarRefusalReason>> SetContactAsync(
        RegistrarContactContext context,
        CancellationToken ct)
    {
        // Extended attributes are refused before the contacts are checked or the account is
        // reached.
        if (NameAmUnsupportedInput.AsksForExtendedAttributes(context.ExtendedAttributes))
        {
            return OperationResult<RegistrarRefusalReason>.Refused(
                RegistrarRefusalReason.DomainUnavailable);
        }

        // The holder and every role contact must meet the purchase completeness rules. The &&
        // skips the role contacts once the holder fails.
        var complete = NameAmContactChecks.IsCompleteForPurchase(context.Contact)
            && NameAmContactChecks.AreCompleteForPurchase(context.RoleContacts);
        if (!complete)
        {
            return OperationResult<RegistrarRefusalReason>.Refused(
                RegistrarRefusalReason.InvalidContactInformation);
        }

        var change = NameAmDomainChange.ForContact(context.Contact, context.RoleContacts);
        return await ChangeAsync(
            context.Connection, context.Domain.Name, change,
            RegistrarRefusalReason.InvalidContactInformation, ct);
    }

    /// <summary>
    /// Reads the records in return order, failing on a domain whose records
    /// cannot be read rather than reporting it unsigned.
    /// </summary>
    /// <param name="context">The account and the domain.</param>
    /// <param name="ct">Cancellation.</param>
    /// <returns>The records, or a refusal.</returns>
    public async Task<ValueResult<IReadOnlyList<RegistrarDsRecord>, RegistrarRefusalReason>> GetDnssecAsync(
        RegistrarDomainContext context,
        CancellationToken ct) =>
        await runner.RunOnDomainAsync(
            context.Connection, context.Domain.Name,
            async (session, name) =>
            {
                var domain = await session.FindDomainAsync(name, ct);
                if (domain is null)
                {
                    return ValueResult<IReadOnlyList<RegistrarDsRecord>, RegistrarRefusalReason>.NotFound();
                }

                // Throwing keeps an unreadable DNSSEC state from being returned as an empty list,
                // which would read as an unsigned domain. The runner turns the exception into a
                // result for the caller.
                if (domain.HasUnreadableDnssec)
                {
                    throw new NameAmUnexpectedReplyException(NameAmUnexpectedKind.UnreadableDnssec);
                }

                return ValueResult<IReadOnlyList<RegistrarDsRecord>, RegistrarRefusalReason>.Done(domain.DnsSec);
            },
            value => ValueResult<IReadOnlyList<RegistrarDsRecord>, RegistrarRefusalReason>.Refused(value),
            () => ValueResult<IReadOnlyList<RegistrarDsRecord>, RegistrarRefusalReason>.NotFound(),
            ct);

    /// <summary>
    /// Replaces the DS records the domain holds.
    /// </summary>
    /// <param name="context">The account, the domain, and the new records.</param>
    /// <param name="ct">Cancellation.</param>
    /// <returns>An empty success, or the declined refusal.</returns>
    public async Task<OperationResult<RegistrarRefusalReason>> SetDnssecAsync(
        RegistrarDnssecContext context,
        CancellationToken ct)
    {
        // The records are submitted exactly as given, with no checks at this point.
        var change = NameAmDomainChange.ForDnsSec(context.Records);
        return await ChangeAsync(
            context.Connection, context.Domain.Name, change,
            RegistrarRefusalReason.DomainUnavailable, ct);
    }

    /// <summary>
    /// Reads the dates the page shows. A domain whose dates cannot be read is
    /// refused rather than given dates invented for it.
    /// </summary>
    /// <param name="context">The account and the domain.</param>
    /// <param name="ct">Cancellation.</param>
    /// <returns>The dates, or a refusal.</returns>
    public async Task<ValueResult<RegistrarWhois, RegistrarRefusalReason>> GetWhoisAsync(
        RegistrarWhoisContext context,
        CancellationToken ct) =>
        await runner.RunOnDomainAsync(
            context.Connection, context.DomainName,
            async (session, name) =>
            {
                var domain = await session.FindDomainAsync(name, ct);
                if (domain is null)
                {
                    return ValueResult<RegistrarWhois, RegistrarRefusalReason>.NotFound();
                }

                // Both dates are required. Rather than filling in a missing one, this throws so
                // the runner reports a failure.
                if (domain.RegisteredAt is null || domain.ExpiresAt is null)
                {
                    throw new NameAmUnexpectedReplyException(NameAmUnexpectedKind.UnreadableWhois);
                }

                // The holder may be absent, in which case the record carries an empty name.
                var registrant = RegistrantOf(domain.Registrant);
                var whois = new RegistrarWhois(RegistrarName, registrant, domain.RegisteredAt.Value, domain.ExpiresAt.Value);
                return ValueResult<RegistrarWhois, RegistrarRefusalReason>.Done(whois);
            },
            value => ValueResult<RegistrarWhois, RegistrarRefusalReason>.Refused(value),
            () => ValueResult<RegistrarWhois, RegistrarRefusalReason>.NotFound(),
            ct);

    /// <summary>
    /// Reads one page of the account's domains, handing back the page number
    /// for the next read. The cursor is the page number.
    /// </summary>
    /// <param name="context">The account and the page.</param>
    /// <param name="ct">Cancellation.</param>
    /// <returns>The page, or a refusal.</returns>
    public async Task<ValueResult<RegistrarDomainPage, RegistrarRefusalReason>> ListDomainsAsync(
        RegistrarDomainListContext context,
        CancellationToken ct)
    {
        // A null cursor starts at page 1. Any given cursor must be plain digits under
        // NumberStyles.None. Signs, spaces, group separators and values beyond int are all
        // refused, as is "0" because it falls below FirstPage. For example, "3" reads page 3,
        // while "-1", " 2" and "1,000" are refused with DomainUnavailable.
        var page = FirstPage;
        if (context.Cursor is not null
            && (!int.TryParse(context.Cursor, NumberStyles.None, CultureInfo.InvariantCulture, out page)
                || page < FirstPage))
        {
            return ValueResult<RegistrarDomainPage, RegistrarRefusalReason>.Refused(
                RegistrarRefusalReason.DomainUnavailable);
        }

        // Listing is account-wide and names no domain, so it uses RunAsync, which has no not-found
        // path.
        return await runner.RunAsync(
            context.Connection,
            async session =>
            {
                var slice = await session.ListDomainsPageAsync(page, ct);
                // Each listed domain's name fills both fields of RegistrarDomain.
                List<RegistrarListedDomain> domains = [.. slice.Domains.Select(domain => new RegistrarListedDomain(
                    new RegistrarDomain(domain.Name, domain.Name), domain.ExpiresAt))];
                // The next cursor is the following page number in invariant form. Page 3 with more
                // to come yields "4", and the last page yields null, which ends the listing.
                var next = slice.HasNext
                    ? (page + 1).ToString(CultureInfo.InvariantCulture)
                    : null;
                return ValueResult<RegistrarDomainPage, RegistrarRefusalReason>.Done(
                    new RegistrarDomainPage(domains, next));
            },
            value => ValueResult<RegistrarDomainPage, RegistrarRefusalReason>.Refused(value),
            ct);
    }

    /// <summary>
    /// Reads the account's balance.
    /// </summary>
    /// <param name="context">The account.</param>
    /// <param name="ct">Cancellation.</param>
    /// <returns>The balance, or a refusal.</returns>
    public async Task<ValueResult<RegistrarBalance, RegistrarRefusalReason>> GetBalanceAsync(
        RegistrarBalanceContext context,
        CancellationToken ct) =>
        await runner.RunAsync(
            context.Connection,
            async session =>
            {
                var balance = await session.GetBalanceAsync(ct);
                return ValueResult<RegistrarBalance, RegistrarRefusalReason>.Done(
                    new RegistrarBalance(balance.Currency, balance.Amount));
            },
            value => ValueResult<RegistrarBalance, RegistrarRefusalReason>.Refused(value),
            ct);

    /// <summary>
    /// Submits one change and reports the form's reply in registrar terms.
    /// </summary>
    /// <param name="connection">The account to act as.</param>
    /// <param name="domainName">The domain, as the caller wrote it.</param>
    /// <param name="change">The change to submit.</param>
    /// <param name="declined">The refusal a rejected change carries.</param>
    /// <param name="ct">Cancellation.</param>
    /// <returns>An empty success, or a refusal.</returns>
    private async Task<OperationResult<RegistrarRefusalReason>> ChangeAsync(
        RegistrarConnection connection,
        string domainName,
        NameAmDomainChange change,
        RegistrarRefusalReason declined,
        CancellationToken ct) =>
        await runner.RunOnDomainAsync(
            connection, domainName,
            async (session, name) => NameAmOutcomes.ResultForChange(
                await session.UpdateDomainAsync(name, change, ct), declined),
            OperationResult<RegistrarRefusalReason>.Refused,
            OperationResult<RegistrarRefusalReason>.NotFound,
            ct);

    /// <summary>
    /// Names the holder: the organisation when given, otherwise the person.
    /// </summary>
    /// <param name="registrant">The holder.</param>
    /// <returns>The holder's name, or an empty string when there is none.</returns>
    private static string RegistrantOf(RegistrarContact? registrant)
    {
        if (registrant is null)
        {
            return string.Empty;
        }

        // The organisation wins when it is non-blank. Otherwise the person's names are joined and
        // trimmed, so a missing part leaves no stray space: "Ann" and an empty last name give
        // "Ann", and two empty names give "".
        return string.IsNullOrWhiteSpace(registrant.Organization)
            ? (registrant.FirstName + " " + registrant.LastName).Trim()
            : registrant.Organization;
    }
}
