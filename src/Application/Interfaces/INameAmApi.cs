using Renrelia.Hostpanel.Plugins.NameAm.Domain;

namespace Renrelia.Hostpanel.Plugins.NameAm.Application.Interfaces;

/// <summary>Opens sessions at the Name.am account a connection names.</summary>
internal interface INameAmApi
{
    /// <summary>A session on a saved token or a fresh sign-in; null when the account refused it.</summary>
    Task<INameAmSession?> OpenSessionAsync(NameAmConnection connection, CancellationToken ct);

    /// <summary>Signs in afresh; null when the account refused it.</summary>
    Task<INameAmSession?> SignInAsync(NameAmConnection connection, CancellationToken ct);
}
