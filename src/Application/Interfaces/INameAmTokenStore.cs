using Renrelia.Hostpanel.Plugins.NameAm.Domain;

namespace Renrelia.Hostpanel.Plugins.NameAm.Application.Interfaces;

/// <summary>Keeps the session token of a connection between calls.</summary>
internal interface INameAmTokenStore
{
    Task<string?> FindAsync(NameAmConnection connection, CancellationToken ct);

    Task SaveAsync(NameAmConnection connection, string token, CancellationToken ct);

    Task ForgetAsync(NameAmConnection connection, CancellationToken ct);
}
