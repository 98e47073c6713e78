// Stands in for the hosting panel's transport: it trusts a self-signed certificate on loopback addresses only.
using System.Net.Security;
using Hostpanel.Sdk.Plugins.Provisioning;

namespace Hostpanel.Host;

public sealed class LoopbackTransport : IPanelTransport
{
    private readonly HttpClientHandler handler = new()
    {
        ServerCertificateCustomValidationCallback = (request, _, _, errors) =>
            errors == SslPolicyErrors.None || request.RequestUri is { IsLoopback: true },
    };

    public HttpClient CreateClient() => new(handler, disposeHandler: false);
}
