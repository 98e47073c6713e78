// Stands in for the hosting panel's SDK, which no registry serves.
namespace Hostpanel.Sdk.Plugins.Enums;

/// <summary>Why a registrar refused or could not carry out a call.</summary>
public enum RegistrarRefusalReason
{
    InvalidCredentials,
    InvalidDomainName,
    DomainInvalid,
    DomainUnavailable,
    ContactDetailsRequired,
    InvalidContactInformation,
    IncompleteDetails,
    EppCodeRequired,
    InsufficientFunds,
    RegistrarUnavailable,
    TransferUnavailable,
    TransferNotAllowed,
    Fault,
}

/// <summary>Why a name that is not available is not.</summary>
public enum RegistrarAvailabilityReason
{
    Invalid,
    Premium,
}

/// <summary>The DNS record types the panel knows.</summary>
public enum RegistrarDnsRecordType
{
    A,
    Aaaa,
    CName,
    Mx,
    Txt,
    Ns,
    Srv,
}

/// <summary>How a connection test ended.</summary>
public enum PanelConnectionOutcome
{
    Connected,
    InvalidSettings,
    Unauthorized,
    Unreachable,
}

/// <summary>A plugin's verdict on itself.</summary>
public enum PluginHealth
{
    Healthy,
    Error,
}

/// <summary>Why an exchange through <c>PluginHttp</c> failed.</summary>
public enum PluginHttpFault
{
    Unreachable,
    Timeout,
    ResponseTooLarge,
    DestinationRejected,
}
