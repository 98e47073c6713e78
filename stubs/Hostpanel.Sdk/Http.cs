// Stands in for the hosting panel's SDK, which no registry serves.
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.Http;

/// <summary>An exchange that failed on the way, with why.</summary>
public sealed class PluginHttpException(PluginHttpFault fault, Exception? inner = null)
    : Exception($"The HTTP exchange failed: {fault}.", inner)
{
    public PluginHttpFault Fault { get; } = fault;
}

/// <summary>Outbound HTTP for plugins: each step bounded in time on the given clock, each body in size.</summary>
public sealed class PluginHttp(TimeProvider time)
{
    /// <summary>Sends the request and waits for the headers, for no longer than <paramref name="timeout"/>.</summary>
    public Task<HttpResponseMessage> SendAsync(
        HttpClient client, HttpRequestMessage request, TimeSpan timeout, CancellationToken ct) =>
        BoundAsync(token => client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token), timeout, ct);

    /// <summary>Reads the body, failing once it passes <paramref name="maxBytes"/> or the time is up.</summary>
    public Task<byte[]> ReadBoundedAsync(
        HttpResponseMessage response, long maxBytes, TimeSpan timeout, CancellationToken ct) =>
        BoundAsync(async token =>
        {
            if (response.Content.Headers.ContentLength > maxBytes)
            {
                throw new PluginHttpException(PluginHttpFault.ResponseTooLarge);
            }

            await using var stream = await response.Content.ReadAsStreamAsync(token);
            using var body = new MemoryStream();
            var buffer = new byte[81920];
            int read;
            while ((read = await stream.ReadAsync(buffer, token)) > 0)
            {
                if (body.Length + read > maxBytes)
                {
                    throw new PluginHttpException(PluginHttpFault.ResponseTooLarge);
                }

                body.Write(buffer, 0, read);
            }

            return body.ToArray();
        }, timeout, ct);

    /// <summary>Refuses an answer that came from another scheme, host or port than the one asked.</summary>
    public static void EnsureFinalHost(HttpResponseMessage response, Uri address)
    {
        var final = response.RequestMessage?.RequestUri;
        if (final is null
            || !string.Equals(final.Scheme, address.Scheme, StringComparison.OrdinalIgnoreCase)
            || !string.Equals(final.Host, address.Host, StringComparison.OrdinalIgnoreCase)
            || final.Port != address.Port)
        {
            throw new PluginHttpException(PluginHttpFault.DestinationRejected);
        }
    }

    private async Task<T> BoundAsync<T>(Func<CancellationToken, Task<T>> step, TimeSpan timeout, CancellationToken ct)
    {
        using var deadline = new CancellationTokenSource(timeout, time);
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct, deadline.Token);
        try
        {
            return await step(linked.Token);
        }
        catch (OperationCanceledException ex) when (!ct.IsCancellationRequested)
        {
            throw new PluginHttpException(PluginHttpFault.Timeout, ex);
        }
        catch (HttpRequestException ex)
        {
            throw new PluginHttpException(PluginHttpFault.Unreachable, ex);
        }
    }
}
