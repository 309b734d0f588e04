/*
 * Produces a DateTime from one of four sources, chosen by the "source" input, which defaults to
 * "currTime" and is matched case-insensitively. The sources are the current time, a parsed string,
 * and a Unix timestamp in seconds or in milliseconds. Only the choice of source is guarded: an
 * exception there, such as an unknown source or an out-of-range timestamp, returns a failed
 * result. Errors in the formatting that follows propagate. The value is then written both raw and
 * formatted.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Abstractions.Operations.Core;
using Quicker.ActionRuntime.Core.Operations;

namespace Quicker.ActionRuntime.Core.Modules.Compute;

/// <summary>复刻 quicker_sys:getCurrentTime。</summary>
public sealed class GetCurrentTimeStepModule : RuntimeAttributeStepModule<GetCurrentTimeStepModule.Params>
{
    public const string StepKey = "sys:getCurrentTime";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        DateTime value;
        try
        {
            // useUtc affects only the currTime and fromString sources. Both timestamp sources
            // convert to local time regardless of useUtc.
            value = p.Source.ToLowerInvariant() switch
            {
                "currtime" => TimeOperations.Now(p.UseUtc),
                "fromstring" => TimeOperations.Parse(
                    StepParamReader.ReadInputString(p.Context, p.Step, "timeStr") ?? string.Empty,
                    new TimeParseOptions
                    {
                        InputFormat = StepParamReader.ReadInputString(p.Context, p.Step, "inputFormat"),
                        UseUtc = p.UseUtc
                    }),
                "fromunixtimestamp" => DateTimeOffset.FromUnixTimeSeconds(
                    StepParamReader.ReadInputInt64(p.Context, p.Step, "timeStamp", 0L)).LocalDateTime,
                "fromunixtimestampms" or "source_unixtimestampms" => DateTimeOffset.FromUnixTimeMilliseconds(
                    StepParamReader.ReadInputInt64(p.Context, p.Step, "timeStamp", 0L)).LocalDateTime,
                _ => throw new InvalidOperationException("Unsupported time source: " + p.Source)
            };
        }
        catch (Exception ex)
        {
            return StepResult.Failed(ex.Message);
        }

        p.SetOutput(value);
        // The format string is taken from the format input first, then formatString, and falls
        // back to "O" when neither is given.
        var format = StepParamReader.ReadInputString(p.Context, p.Step, "format")
                   ?? StepParamReader.ReadInputString(p.Context, p.Step, "formatString")
                   ?? "O";
        var formatted = TimeOperations.Format(value, format);
        p.SetFormatted(formatted);
        // The formatted text is also copied to strValue, but only when the step declares strValue
        // among its outputs.
        if (p.Step.OutputParams.ContainsKey("strValue"))
        {
            StepParamReader.WriteOutput(p.Context, p.Step, "strValue", formatted);
        }
        p.SetIsSuccess(true);
        return StepResult.Success;
    }

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, IRuntimeContext context) : base(step, context) { }

        public string Source => StepParamReader.ReadInputString(Context, Step, "source") ?? "currTime";

        public bool UseUtc => StepParamReader.ReadInputBoolean(Context, Step, "useUtc", false);

        public void SetOutput(object? value) => StepParamReader.WriteOutput(Context, Step, "output", value);

        public void SetFormatted(string? value) => StepParamReader.WriteOutput(Context, Step, "formatted", value);

        public void SetIsSuccess(bool value) => StepParamReader.WriteOutput(Context, Step, "isSuccess", value);
    }
}
