// Stands in for the hosting panel's SDK, which no registry serves.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Hostpanel.Sdk.Base;

/// <summary>The base of a registrar plugin: the panel hands it its id, configuration and logger.</summary>
public abstract class RegistrarProviderBase
{
    private readonly IConfiguration configuration;

    protected RegistrarProviderBase(string id, IConfiguration configuration, ILogger logger)
    {
        this.configuration = configuration;
    }

    /// <summary>One setting of the plugin's own configuration, or null when it is not set.</summary>
    protected string? GetConfig(string key) => configuration[key];
}
