namespace Renrelia.Hostpanel.Plugins.NameAm.Domain.Enums;

/// <summary>What a purchase buys.</summary>
public enum NameAmPurchaseKind
{
    Registration,
    Transfer,
    Renewal,
}
