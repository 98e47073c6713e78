namespace Renrelia.Hostpanel.Plugins.NameAm.Domain;

/// <summary>
/// The registrar balance. NameAM has no other money concept — no invoices, no payment methods, no
/// top-up — so this is the whole money surface. It backs the
/// generic <c>BalanceSyncJob</c>, which is why the plugin declares <see cref="NameAmCapabilities"/>
/// without <c>Invoices</c>.
/// </summary>
/// <param name="Currency">ISO 4217. Today the API returns only <c>GBP</c>.</param>
/// <param name="Amount">Major units. No endpoint converts these — there is no minor-unit API.</param>
public sealed record NameAmBalance(string Currency, decimal Amount);
