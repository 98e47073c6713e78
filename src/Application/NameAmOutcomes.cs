using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Results;
using Renrelia.Hostpanel.Plugins.NameAm.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.NameAm.Application;

/// <summary>
/// Turns a provider verdict into the contracts the core expects: which reason a purchase gave up
/// with, and whether a domain change was acted on.
/// </summary>
internal static class NameAmOutcomes
{
    /// <summary>The reason a purchase is reported with; unavailability keeps the caller's own word.</summary>
    public static RegistrarRefusalReason ReasonForPurchase(
        NameAmWriteOutcome outcome,
        RegistrarRefusalReason unavailable) => outcome switch
    {
        NameAmWriteOutcome.InsufficientFunds => RegistrarRefusalReason.InsufficientFunds,
        NameAmWriteOutcome.DomainUnavailable => unavailable,
        NameAmWriteOutcome.NotAuthorised => RegistrarRefusalReason.InvalidCredentials,
        NameAmWriteOutcome.Declined => RegistrarRefusalReason.Fault,
        NameAmWriteOutcome.Accepted or NameAmWriteOutcome.NotFound =>
            throw new ArgumentOutOfRangeException(nameof(outcome),
                outcome,
                "A purchase that was accepted or not found has no refusal reason."),
        _ => throw new ArgumentOutOfRangeException(nameof(outcome), outcome, "The outcome is not known."),
    };

    /// <summary>Whether a domain change was carried out, and if not, why.</summary>
    public static OperationResult<RegistrarRefusalReason> ResultForChange(
        NameAmWriteOutcome outcome,
        RegistrarRefusalReason declined) => outcome switch
    {
        NameAmWriteOutcome.Accepted => OperationResult<RegistrarRefusalReason>.Done(),
        NameAmWriteOutcome.NotFound => OperationResult<RegistrarRefusalReason>.NotFound(),
        NameAmWriteOutcome.NotAuthorised =>
            OperationResult<RegistrarRefusalReason>.Refused(RegistrarRefusalReason.InvalidCredentials),
        NameAmWriteOutcome.InsufficientFunds
            or NameAmWriteOutcome.DomainUnavailable
            or NameAmWriteOutcome.Declined =>
            OperationResult<RegistrarRefusalReason>.Refused(declined),
        _ => throw new ArgumentOutOfRangeException(nameof(outcome), outcome, "The outcome is not known."),
    };
}
