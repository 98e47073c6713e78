using Renrelia.Hostpanel.Plugins.NameAm.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.NameAm.Domain;

/// <summary>A single retail price for one (lifecycle kind, year count) cell of a custom-TLD plan: the full charge
/// for that option. There is no separate initial-vs-renewal discount in the model — every cell carries its own
/// whole-period price, so an N-year purchase resolves to the single N-year cell directly.</summary>
/// <param name="Kind">Which lifecycle this price applies to.</param>
/// <param name="Years">The whole number of years the charge covers.</param>
/// <param name="Price">The full retail charge for that period, as written.</param>
public sealed record NameAmPlanPrice(NameAmPurchaseKind Kind, int Years, decimal Price);
