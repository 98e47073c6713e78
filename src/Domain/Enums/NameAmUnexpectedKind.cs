namespace Renrelia.Hostpanel.Plugins.NameAm.Domain.Enums;

/// <summary>How an answer of Name.am fell short of what the call needs.</summary>
public enum NameAmUnexpectedKind
{
    NotApi,
    TooLarge,
    WrongHost,
    UnexpectedStatus,
    NoProofOfPurchase,
    ListNeverEnds,
    UnreadableWhois,
    UnreadableZone,
    UnreadableDnssec,
    AccessRefused,
    SettingsNotApplied,
    UnreadableBalance,
}
