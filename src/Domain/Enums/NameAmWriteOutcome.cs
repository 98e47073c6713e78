namespace Renrelia.Hostpanel.Plugins.NameAm.Domain.Enums;

/// <summary>What Name.am answered to a purchase or a domain change.</summary>
public enum NameAmWriteOutcome
{
    Accepted,
    NotFound,
    InsufficientFunds,
    DomainUnavailable,
    NotAuthorised,
    Declined,
}
