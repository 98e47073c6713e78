// Stands in for the hosting panel's SDK, which no registry serves.
namespace Hostpanel.Sdk.Plugins.Results;

/// <summary>How a plugin call ended.</summary>
public enum ResultOutcome
{
    Done,
    AlreadyDone,
    NotFound,
    Refused,
    NotSupported,
}

/// <summary>The answer of a call that hands back a value.</summary>
public sealed record ValueResult<TValue, TReason>(ResultOutcome Outcome, TValue? Value, TReason? Reason)
    where TReason : struct
{
    public static ValueResult<TValue, TReason> Done(TValue value) => new(ResultOutcome.Done, value, null);

    public static ValueResult<TValue, TReason> AlreadyDone(TValue value) => new(ResultOutcome.AlreadyDone, value, null);

    public static ValueResult<TValue, TReason> NotFound() => new(ResultOutcome.NotFound, default, null);

    public static ValueResult<TValue, TReason> Refused(TReason reason) => new(ResultOutcome.Refused, default, reason);
}

/// <summary>The answer of a call that hands back nothing but how it ended.</summary>
public sealed record OperationResult<TReason>(ResultOutcome Outcome, TReason? Reason)
    where TReason : struct
{
    public static OperationResult<TReason> Done() => new(ResultOutcome.Done, null);

    public static OperationResult<TReason> NotFound() => new(ResultOutcome.NotFound, null);

    public static OperationResult<TReason> Refused(TReason reason) => new(ResultOutcome.Refused, reason);

    public static OperationResult<TReason> NotSupported() => new(ResultOutcome.NotSupported, null);
}
