using System.Text.Json;
using Renrelia.Hostpanel.Plugins.NameAm.Domain;
using Renrelia.Hostpanel.Plugins.NameAm.Infrastructure.Wire;

namespace Renrelia.Hostpanel.Plugins.NameAm.Infrastructure.Json;

/// <summary>Reads the products list: one entry a TLD, with its plans.</summary>
internal static class NameAmProductReader
{
    /// <summary>
    /// A product without a TLD is left out, and so is a plan of an unknown behavior or without a
    /// whole number of years and a price.
    /// </summary>
    public static IReadOnlyList<NameAmProduct> Read(JsonElement root)
    {
        var products = new List<NameAmProduct>();
        foreach (var row in NameAmJson.RequireArray(root))
        {
            if (NameAmProduct.NormalizeTld(NameAmJson.ReadString(row, NameAmMembers.Tld)) is not { } tld)
            {
                continue;
            }

            var plans = new List<NameAmPlanPrice>();
            foreach (var plan in NameAmJson.ReadArray(row, NameAmMembers.Plans))
            {
                if (NameAmJson.ReadString(plan, NameAmMembers.Behavior) is { } behavior
                    && NameAmWireMapper.KindOfBehavior(behavior) is { } kind
                    && NameAmJson.ReadInt(plan, NameAmMembers.Duration) is { } years
                    && plan.TryGetProperty(NameAmMembers.CurrentPrice, out var price)
                    && price.ValueKind == JsonValueKind.Number
                    && price.TryGetDecimal(out var amount))
                {
                    plans.Add(new NameAmPlanPrice(kind, years, amount));
                }
            }

            products.Add(new NameAmProduct(tld, plans));
        }

        return products;
    }
}
