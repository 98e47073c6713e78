using Renrelia.Hostpanel.Plugins.NameAm.Domain;
using Renrelia.Hostpanel.Plugins.NameAm.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.NameAm.Application.Interfaces;

/// <summary>The calls an operation makes at a signed-in account.</summary>
internal interface INameAmSession
{
    Task<NameAmAvailability> CheckAvailabilityAsync(NameAmDomainName domain, CancellationToken ct);

    /// <summary>The domain as the account's list holds it, or null when the account holds no such domain.</summary>
    Task<NameAmDomain?> FindDomainAsync(NameAmDomainName domain, CancellationToken ct);

    Task<NameAmDomainPage> ListDomainsPageAsync(int page, CancellationToken ct);

    Task<NameAmWriteOutcome> PurchaseAsync(NameAmPurchase purchase, CancellationToken ct);

    Task<NameAmWriteOutcome> UpdateDomainAsync(NameAmDomainName domain, NameAmDomainChange change, CancellationToken ct);

    Task<NameAmTransferCode> GetTransferCodeAsync(NameAmDomainName domain, CancellationToken ct);

    Task<IReadOnlyList<NameAmProduct>> GetProductsAsync(CancellationToken ct);

    Task<NameAmBalance> GetBalanceAsync(CancellationToken ct);
}
