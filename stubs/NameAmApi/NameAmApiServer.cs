// Stands in for the Name.am API: the HTTPS host and the routes of the calls the plugin makes.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;

namespace NameAmApi;

public static class NameAmApiServer
{
    /// <summary>The API on the given command line (<c>--urls</c>), its state fresh from the seed file beside it.</summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        var certificate = CreateCertificate();
        builder.WebHost.ConfigureKestrel(kestrel =>
            kestrel.ConfigureHttpsDefaults(https => https.ServerCertificate = certificate));
        builder.Logging.SetMinimumLevel(LogLevel.Warning);

        var app = builder.Build();
        var state = NameAmState.Load(Path.Combine(AppContext.BaseDirectory, "seed.json"));

        // Every call but the login carries a session token or the account's API key as its bearer.
        app.Use(async (context, next) =>
        {
            var header = context.Request.Headers.Authorization.ToString();
            if (context.Request.Path.StartsWithSegments("/client")
                && !(header.StartsWith("Bearer ", StringComparison.Ordinal) && state.Accepts(header["Bearer ".Length..])))
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                await context.Response.WriteAsJsonAsync(new { message = "Unauthenticated." });
                return;
            }

            await next();
        });

        app.MapPost("/auth/login", (JsonObject login) => state.Login(login));
        app.MapGet("/client/user", () => state.User());
        app.MapPost("/client/domains/check", (JsonArray checks) => state.Check(checks));
        app.MapGet("/client/domains", (int? page) => state.List(page ?? 1));
        app.MapPost("/client/carts/purchase", (JsonArray items) => state.Purchase(items));
        app.MapPut("/client/domains/{name}", (string name, JsonObject change) => state.Update(name, change));
        app.MapGet("/client/domains/{name}/transfer", (string name) => state.TransferCode(name));
        app.MapGet("/client/products", () => state.Products());
        return app;
    }

    /// <summary>A self-signed certificate for the loopback names, made anew at each start.</summary>
    private static X509Certificate2 CreateCertificate()
    {
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256);
        var names = new SubjectAlternativeNameBuilder();
        names.AddDnsName("localhost");
        names.AddIpAddress(IPAddress.Loopback);
        names.AddIpAddress(IPAddress.IPv6Loopback);
        request.CertificateExtensions.Add(names.Build());
        using var created = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddDays(30));
        return X509CertificateLoader.LoadPkcs12(created.Export(X509ContentType.Pfx), null);
    }
}
