// Stands in for the hosting panel's plugin store: in memory, one for the run.
using System.Collections.Concurrent;
using Hostpanel.Sdk.Plugins.Store;

namespace Hostpanel.Host;

public sealed class MemoryPluginStore : IPluginStore
{
    private readonly ConcurrentDictionary<string, string> values = new();

    public Task<string?> GetAsync(string key, CancellationToken ct) =>
        Task.FromResult(values.TryGetValue(key, out var value) ? value : null);

    public Task SetAsync(string key, string value, CancellationToken ct)
    {
        values[key] = value;
        return Task.CompletedTask;
    }

    public Task RemoveAsync(string key, CancellationToken ct)
    {
        values.TryRemove(key, out _);
        return Task.CompletedTask;
    }
}
