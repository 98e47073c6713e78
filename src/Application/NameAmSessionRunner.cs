using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Registrar;
using Renrelia.Hostpanel.Plugins.NameAm.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.NameAm.Domain;
using Renrelia.Hostpanel.Plugins.NameAm.Domain.Enums;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.NameAm.Application;

/// <summary>
/// Opens an account session for an operation and turns a missing account, a sign-in the provider
/// refused and a credential it stopped recognising into the contracts' own reason. Each
/// operation opens its own session; nothing is shared between one operation and the next.
/// </summary>
internal sealed class NameAmSessionRunner(INameAmApi api, ILogger logger)
{
    /// <summary>
    /// Runs <paramref name="work"/> in a session; a credential the provider refuses is reported
    /// as a refusal. An account the panel has no credential for is refused without sending anything.
    /// </summary>
    public async Task<TResult> RunAsync<TResult>(
        RegistrarConnection registrar,
        Func<INameAmSession, Task<TResult>> work,
        Func<RegistrarRefusalReason, TResult> refuse,
        CancellationToken ct)
    {
        // An account with no credential stops here, so no request is sent.
        if (Connect(registrar) is not { } connection)
        {
            logger.LogWarning("The Name.am account is not configured; nothing was sent.");
            return refuse(RegistrarRefusalReason.InvalidCredentials);
        }

        // A null session means the provider refused the sign-in. It is reported with the same
        // reason as a missing credential.
        if (await api.OpenSessionAsync(connection, ct) is not { } session)
        {
            logger.LogWarning("Name.am rejected the account.");
            return refuse(RegistrarRefusalReason.InvalidCredentials);
        }

        // Only an AccessRefused reply raised during the work becomes a refusal. Other unexpected
        // replies, unavailability and any other exception all reach the caller.
        try
        {
            return await work(session);
        }
        catch (NameAmUnexpectedReplyException ex)
            when (ex.Kind is NameAmUnexpectedKind.AccessRefused)
        {
            logger.LogWarning("Name.am refused the credential.");
            return refuse(RegistrarRefusalReason.InvalidCredentials);
        }
    }

    /// <summary>A name taken from the caller, parsed once; an unusable one meets neither a page nor a change.</summary>
    public Task<TResult> RunOnDomainAsync<TResult>(
        RegistrarConnection registrar,
        string domainName,
        Func<INameAmSession, NameAmDomainName, Task<TResult>> work,
        Func<RegistrarRefusalReason, TResult> refuse,
        Func<TResult> notFound,
        CancellationToken ct)
    {
        // An unparseable name is reported as not found before any session is opened, so nothing is
        // sent for it.
        if (NameAmDomainName.Parse(domainName) is not { } name)
        {
            return Task.FromResult(notFound());
        }

        return RunAsync(registrar, session => work(session, name), refuse, ct);
    }

    /// <summary>Replies only to saying whether the panel can reach the account; nothing at the account changes.</summary>
    public async Task<PanelConnectionTestResult> TestConnectionAsync(
        RegistrarConnection registrar,
        CancellationToken ct)
    {
        if (Connect(registrar) is not { } connection)
        {
            return PanelConnectionTestResult.Failed(PanelConnectionOutcome.InvalidSettings);
        }

        // Unlike RunAsync, the test catches unavailability and unexpected replies and reports them
        // as unreachable. Any other exception still propagates.
        try
        {
            // This only signs in; no session is opened and nothing at the account changes.
            if (await api.SignInAsync(connection, ct) is not null)
            {
                return PanelConnectionTestResult.Connected();
            }

            logger.LogWarning("Name.am rejected the account in the connection test.");
            return PanelConnectionTestResult.Failed(PanelConnectionOutcome.Unauthorized);
        }
        catch (Exception ex) when (ex is NameAmUnavailableException or NameAmUnexpectedReplyException)
        {
            // Only the exception's type name is logged.
            logger.LogWarning("The Name.am connection test failed ({ErrorType}).", ex.GetType().Name);
            return PanelConnectionTestResult.Failed(PanelConnectionOutcome.Unreachable);
        }
    }

    /// <summary>Null when the registrar record carries no account at all.</summary>
    private static NameAmConnection? Connect(RegistrarConnection registrar) =>
        NameAmConnectionFactory.Create(registrar.AccountName, registrar.ApiKey, registrar.ApiUrl);
}
