/*
 * Stateless adapter that exposes TimeOperations through ITimeOperations: getting the current time,
 * formatting, parsing, adding, differencing and coercing values to DateTime. Every member passes
 * its request object straight to the static helper and returns the result as is, so all time rules
 * live in TimeOperations.
 */
namespace Quicker.ActionRuntime.Core.Operations.Services;

public sealed class TimeOperationsService :
    Quicker.ActionRuntime.Abstractions.Operations.Core.ITimeOperations
{
    public System.DateTime Now(
        Quicker.ActionRuntime.Abstractions.Operations.Core.TimeNowRequest request)
    {
        return TimeOperations.Now(request);
    }

    public string Format(
        Quicker.ActionRuntime.Abstractions.Operations.Core.TimeFormatRequest request)
    {
        return TimeOperations.Format(request);
    }

    public System.DateTime Parse(
        Quicker.ActionRuntime.Abstractions.Operations.Core.TimeParseRequest request)
    {
        return TimeOperations.Parse(request);
    }

    public System.DateTime Add(
        Quicker.ActionRuntime.Abstractions.Operations.Core.TimeAddRequest request)
    {
        return TimeOperations.Add(request);
    }

    /// <summary>
    /// DiffSeconds and DiffFormatted take the same TimeDiffRequest, so one request yields the
    /// difference either as a number of seconds or as text.
    /// </summary>
    public double DiffSeconds(
        Quicker.ActionRuntime.Abstractions.Operations.Core.TimeDiffRequest request)
    {
        return TimeOperations.DiffSeconds(request);
    }

    public string DiffFormatted(
        Quicker.ActionRuntime.Abstractions.Operations.Core.TimeDiffRequest request)
    {
        return TimeOperations.DiffFormatted(request);
    }

    public System.DateTime CoerceDateTime(
        Quicker.ActionRuntime.Abstractions.Operations.Core.TimeCoerceRequest request)
    {
        return TimeOperations.CoerceDateTime(request);
    }
}
