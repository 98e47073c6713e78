/*
 * Maps the outcome of a connection test to a health level and a status message key. Only a
 * successful connection is reported healthy. Its key also tells whether the stored credential
 * looks like an API key.
 */
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Lifecycle;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Registrar;
using Renrelia.Hostpanel.Plugins.NameAm.Domain;

namespace Renrelia.Hostpanel.Plugins.NameAm.Application;

/// <summary>One line of plugin status, from the outcome of logging in; the plugin stays discoverable either way.</summary>
internal static class NameAmStatusReports
{
    /// <summary>
    /// Each status report carries exactly one of these five strings as its message.
    /// </summary>
    public const string ConnectedWithApiKey = "status.connectedWithApiKey";
    public const string ConnectedWithPassword = "status.connectedWithPassword";
    public const string NotConfigured = "status.notConfigured";
    public const string AccessDenied = "status.accessDenied";
    public const string Unreachable = "status.unreachable";

    /// <summary>
    /// InvalidSettings and Unauthorized get their own keys. Every other non-connected outcome, such
    /// as Unreachable, falls to the default arm.
    /// </summary>
    public static PluginStatusReport From(
        PanelConnectionTestResult test,
        RegistrarConnection registrar) => test.Outcome switch
    {
        PanelConnectionOutcome.Connected => new(PluginHealth.Healthy, Connected(registrar)),
        PanelConnectionOutcome.InvalidSettings => new(PluginHealth.Error, NotConfigured),
        PanelConnectionOutcome.Unauthorized => new(PluginHealth.Error, AccessDenied),
        _ => new(PluginHealth.Error, Unreachable),
    };

    /// <summary>
    /// The key chosen depends only on whether IsApiKey accepts the stored ApiKey value, not on the
    /// sign-in itself.
    /// </summary>
    private static string Connected(RegistrarConnection registrar) =>
        NameAmConnection.IsApiKey(registrar.ApiKey) ? ConnectedWithApiKey : ConnectedWithPassword;
}
