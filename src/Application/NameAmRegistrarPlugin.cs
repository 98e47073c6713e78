using Hostpanel.Sdk.Base;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Lifecycle;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Registrar;
using Hostpanel.Sdk.Plugins.Results;
using Hostpanel.Sdk.Plugins.Store;
using Renrelia.Hostpanel.Plugins.NameAm.Infrastructure;
using Renrelia.Hostpanel.Plugins.NameAm.Infrastructure.Configuration;
using Renrelia.Hostpanel.Plugins.NameAm.Infrastructure.Storage;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.NameAm.Application;

/// <summary>
/// The plugin the host discovers and drives: orders, domain changes and zone edits are handed to
/// their own operations, each of which runs in a session opened for the registrar record it is given.
/// </summary>
public sealed class NameAmRegistrarPlugin :
    RegistrarProviderBase,
    IRegistrarOperationsPlugin,
    IRegistrarPlugin,
    IRegistrarWhoisPlugin,
    IRegistrarDomainListPlugin,
    IRegistrarDnssecPlugin,
    IRegistrarBalancePlugin,
    IPluginStatus
{
    /// <summary>The identifier the host knows the plugin by.</summary>
    public const string PluginId = "nameam";

    /// <summary>
    /// All three operation sets share this one runner, so every call opens its own session through
    /// it and none is kept between calls.
    /// </summary>
    private readonly NameAmOrderOperations orders;
    private readonly NameAmDomainOperations domains;
    private readonly NameAmZoneOperations zones;
    private readonly NameAmSessionRunner runner;

    /// <summary>The constructor the host calls, with the standard response deadline and system clock.</summary>
    public NameAmRegistrarPlugin(
        IConfiguration configuration,
        ILogger<NameAmRegistrarPlugin> logger,
        IPanelTransport transport,
        IPluginStore store)
        : this(configuration, logger, transport, store, NameAmLimits.ResponseDeadline, TimeProvider.System)
    {
    }

    /// <summary>Wires the client and the operations over the given transport, deadline and clock.</summary>
    internal NameAmRegistrarPlugin(
        IConfiguration configuration,
        ILogger<NameAmRegistrarPlugin> logger,
        IPanelTransport transport,
        IPluginStore store,
        TimeSpan deadline,
        TimeProvider time)
        : base(PluginId, configuration, logger)
    {
        // One client serves every operation. It speaks over the host's transport with the given
        // deadline and clock, and its token store sits on the host's plugin store.
        NameAmApiClient api = new(
            new NameAmHttp(transport, deadline, time),
            logger,
            new NameAmPluginTokenStore(store));

        // The runner must exist before the operations, since each takes it. Domain operations are
        // the only set built without the logger.
        runner = new NameAmSessionRunner(api, logger);
        orders = new NameAmOrderOperations(runner, logger);
        domains = new NameAmDomainOperations(runner);
        zones = new NameAmZoneOperations(runner, logger);
    }

    /// <summary>Whether the name can be registered.</summary>
    public Task<ValueResult<RegistrarAvailability, RegistrarRefusalReason>> CheckAvailabilityAsync(
        RegistrarAvailabilityContext context,
        CancellationToken ct) => orders.CheckAvailabilityAsync(context, ct);

    /// <summary>Registers the name.</summary>
    public Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> RegisterAsync(
        RegistrarRegisterContext context,
        CancellationToken ct) => orders.RegisterAsync(context, ct);

    /// <summary>Transfers the name in.</summary>
    public Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> TransferAsync(
        RegistrarTransferContext context,
        CancellationToken ct) => orders.TransferAsync(context, ct);

    /// <summary>Renews the name.</summary>
    public Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> RenewAsync(
        RegistrarRenewContext context,
        CancellationToken ct) => orders.RenewAsync(context, ct);

    /// <summary>Whether the name is active at the registrar.</summary>
    public Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> CheckDomainActiveAsync(
        RegistrarDomainContext context,
        CancellationToken ct) => orders.CheckDomainActiveAsync(context, ct);

    /// <summary>A pending transfer cannot be cancelled through this registrar.</summary>
    public Task<OperationResult<RegistrarRefusalReason>> CancelTransferAsync(
        RegistrarDomainContext context,
        CancellationToken ct) => Task.FromResult(OperationResult<RegistrarRefusalReason>.NotSupported());

    /// <summary>Releases the name for a transfer away.</summary>
    public Task<OperationResult<RegistrarRefusalReason>> InitiateOutgoingTransferAsync(
        RegistrarDomainContext context,
        CancellationToken ct) => domains.InitiateOutgoingTransferAsync(context, ct);

    /// <summary>The transfer code of the name.</summary>
    public Task<ValueResult<RegistrarEppCode, RegistrarRefusalReason>> GetEppCodeAsync(
        RegistrarDomainContext context,
        CancellationToken ct) => domains.GetEppCodeAsync(context, ct);

    /// <summary>Points the name at new nameservers.</summary>
    public Task<OperationResult<RegistrarRefusalReason>> SetNameserversAsync(
        RegistrarNameserversContext context,
        CancellationToken ct) => domains.SetNameserversAsync(context, ct);

    /// <summary>Turns automatic renewal on or off.</summary>
    public Task<OperationResult<RegistrarRefusalReason>> SetAutoRenewAsync(
        RegistrarFlagContext context,
        CancellationToken ct) => domains.SetAutoRenewAsync(context, ct);

    /// <summary>Turns whois privacy on or off.</summary>
    public Task<OperationResult<RegistrarRefusalReason>> SetWhoisPrivacyAsync(
        RegistrarFlagContext context,
        CancellationToken ct) => domains.SetWhoisPrivacyAsync(context, ct);

    /// <summary>Turns the registrar lock on or off.</summary>
    public Task<OperationResult<RegistrarRefusalReason>> SetRegistrarLockAsync(
        RegistrarFlagContext context,
        CancellationToken ct) => domains.SetRegistrarLockAsync(context, ct);

    /// <summary>The contact of the name.</summary>
    public Task<ValueResult<RegistrarContact, RegistrarRefusalReason>> GetContactAsync(
        RegistrarDomainContext context,
        CancellationToken ct) => domains.GetContactAsync(context, ct);

    /// <summary>Changes the contact of the name.</summary>
    public Task<OperationResult<RegistrarRefusalReason>> SetContactAsync(
        RegistrarContactContext context,
        CancellationToken ct) => domains.SetContactAsync(context, ct);

    /// <summary>The zone at the provider.</summary>
    public Task<ValueResult<IReadOnlyList<RegistrarDnsRecord>, RegistrarRefusalReason>> GetDnsRecordsAsync(
        RegistrarDomainContext context,
        CancellationToken ct) => zones.GetDnsRecordsAsync(context, ct);

    /// <summary>Publishes a record into the zone.</summary>
    public Task<OperationResult<RegistrarRefusalReason>> AddDnsRecordAsync(
        RegistrarDnsRecordContext context,
        CancellationToken ct) => zones.AddDnsRecordAsync(context, ct);

    /// <summary>Replaces one record.</summary>
    public Task<OperationResult<RegistrarRefusalReason>> UpdateDnsRecordAsync(
        RegistrarDnsRecordUpdateContext context,
        CancellationToken ct) => zones.UpdateDnsRecordAsync(context, ct);

    /// <summary>Removes one record.</summary>
    public Task<OperationResult<RegistrarRefusalReason>> DeleteDnsRecordAsync(
        RegistrarDnsRecordRemovalContext context,
        CancellationToken ct) => zones.DeleteDnsRecordAsync(context, ct);

    /// <summary>The suffixes the account is priced against.</summary>
    public Task<ValueResult<IReadOnlyList<RegistrarTldPricing>, RegistrarRefusalReason>> GetTldPricingAsync(
        RegistrarPricingContext context,
        CancellationToken ct) => orders.GetTldPricingAsync(context, ct);

    /// <summary>The names the account holds.</summary>
    public Task<ValueResult<RegistrarDomainPage, RegistrarRefusalReason>> ListDomainsAsync(
        RegistrarDomainListContext context,
        CancellationToken ct) => domains.ListDomainsAsync(context, ct);

    /// <summary>The balance of the account.</summary>
    public Task<ValueResult<RegistrarBalance, RegistrarRefusalReason>> GetBalanceAsync(
        RegistrarBalanceContext context,
        CancellationToken ct) => domains.GetBalanceAsync(context, ct);

    /// <summary>Signs in and reports whether the account is real and its credential accepted.</summary>
    public Task<PanelConnectionTestResult> TestConnectionAsync(
        RegistrarTestConnectionContext context,
        CancellationToken ct) => runner.TestConnectionAsync(context.Connection, ct);

    /// <summary>The registrant and contacts a registry has on file.</summary>
    public Task<ValueResult<RegistrarWhois, RegistrarRefusalReason>> GetWhoisAsync(
        RegistrarWhoisContext context,
        CancellationToken ct) => domains.GetWhoisAsync(context, ct);

    /// <summary>The security records a registry holds for the name.</summary>
    public Task<ValueResult<IReadOnlyList<RegistrarDsRecord>, RegistrarRefusalReason>> GetDnssecAsync(
        RegistrarDomainContext context,
        CancellationToken ct) => domains.GetDnssecAsync(context, ct);

    /// <summary>Files the security records a registry should publish.</summary>
    public Task<OperationResult<RegistrarRefusalReason>> SetDnssecAsync(
        RegistrarDnssecContext context,
        CancellationToken ct) => domains.SetDnssecAsync(context, ct);

    /// <summary>The plugin's own verdict on itself, for the integration it hosts.</summary>
    public async Task<PluginStatusReport> GetStatusAsync(CancellationToken ct)
    {
        // The status check reads the plugin's own configuration instead of a registrar record from
        // the caller. The email, password and API URL fill the first three places, with no
        // environment and sandbox mode off. The password setting may hold either a password or an
        // API key; the report later tells the two apart by the value alone.
        RegistrarConnection account = new(
            GetConfig("email"),
            GetConfig("password"),
            GetConfig("api_url"),
            Environment: null,
            SandboxMode: false);

        // Going through TestConnectionAsync means a missing account reports NotConfigured without
        // anything being sent. Unavailability and unexpected replies come back as Unreachable,
        // while any other exception escapes this method. The same account object that was tested
        // is handed to the report.
        return NameAmStatusReports.From(await TestConnectionAsync(new(account), ct), account);
    }
}
