// Stands in for the hosting panel's SDK, which no registry serves.
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.Lifecycle
{
    /// <summary>A plugin that reports its own status.</summary>
    public interface IPluginStatus
    {
        Task<PluginStatusReport> GetStatusAsync(CancellationToken ct);
    }

    /// <summary>One line of plugin status.</summary>
    public sealed record PluginStatusReport(PluginHealth Health, string Message);
}

namespace Hostpanel.Sdk.Plugins.Provisioning
{
    /// <summary>The panel's outbound HTTP, handed to the plugin.</summary>
    public interface IPanelTransport
    {
        HttpClient CreateClient();
    }

    /// <summary>How a connection test ended.</summary>
    public sealed record PanelConnectionTestResult(PanelConnectionOutcome Outcome)
    {
        public static PanelConnectionTestResult Connected() => new(PanelConnectionOutcome.Connected);

        public static PanelConnectionTestResult Failed(PanelConnectionOutcome outcome) => new(outcome);
    }
}

namespace Hostpanel.Sdk.Plugins.Store
{
    /// <summary>The panel's key/value store, scoped to one plugin.</summary>
    public interface IPluginStore
    {
        Task<string?> GetAsync(string key, CancellationToken ct);

        Task SetAsync(string key, string value, CancellationToken ct);

        Task RemoveAsync(string key, CancellationToken ct);
    }
}
