namespace Renrelia.Hostpanel.Plugins.NameAm.Infrastructure.Enums;

/// <summary>The calls made to Name.am, named in the log.</summary>
internal enum NameAmOperation
{
    SignIn,
    ReadAccount,
    ReadBalance,
    CheckAvailability,
    ListDomains,
    Purchase,
    UpdateDomain,
    ReadTransferCode,
    ReadProducts,
}
