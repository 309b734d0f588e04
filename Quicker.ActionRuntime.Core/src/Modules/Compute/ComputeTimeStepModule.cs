/*
 * Runs the compute-time step, chosen by the "type" input, which defaults to "endtime" and is
 * matched case-insensitively. It can take the date part of time1, compute the difference between
 * time1 and time2, or add offsets from years down to seconds to time1. All inputs are read and all
 * outputs written through StepParamReader, via the Params wrapper. Any exception, including a
 * failed date coercion, becomes a failed StepResult carrying its message. isSuccess is written
 * only when an operation finishes.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Abstractions.Operations.Core;
using Quicker.ActionRuntime.Core.Operations;

namespace Quicker.ActionRuntime.Core.Modules.Compute;

/// <summary>复刻 quicker_sys:computeTime。</summary>
public sealed class ComputeTimeStepModule : RuntimeAttributeStepModule<ComputeTimeStepModule.Params>
{
    public const string StepKey = "sys:computeTime";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        try
        {
            // Lowercasing the type makes "TimeSpan" and "timespan" select the same branch.
            switch (p.Type.ToLowerInvariant())
            {
                case "getdate":
                {
                    var time = TimeOperations.CoerceDateTime(StepParamReader.ReadInput(p.Context, p.Step, "time1"));
                    // DateTime.Date keeps the calendar day and sets the time of day to 00:00:00,
                    // keeping the same Kind.
                    p.SetOutput(time.Date);
                    break;
                }
                case "timespan":
                {
                    var time1 = TimeOperations.CoerceDateTime(StepParamReader.ReadInput(p.Context, p.Step, "time1"));
                    var time2 = TimeOperations.CoerceDateTime(StepParamReader.ReadInput(p.Context, p.Step, "time2"));
                    // output receives the numeric result of DiffSeconds, and formatted receives
                    // DiffFormatted's text for the same pair of times.
                    p.SetOutput(TimeOperations.DiffSeconds(time1, time2));
                    p.SetFormatted(TimeOperations.DiffFormatted(time1, time2));
                    break;
                }
                case "endtime":
                {
                    // Any offset missing from the step's inputs reads as 0, so only the units that
                    // are given shift time1. The order in which the units are applied is decided
                    // inside TimeOperations.Add.
                    var value = TimeOperations.Add(
                        TimeOperations.CoerceDateTime(StepParamReader.ReadInput(p.Context, p.Step, "time1")),
                        new TimeAddOptions
                        {
                            AddYears = StepParamReader.ReadInputInt32(p.Context, p.Step, "addYears", 0),
                            AddMonths = StepParamReader.ReadInputInt32(p.Context, p.Step, "addMonths", 0),
                            AddDays = StepParamReader.ReadInputInt32(p.Context, p.Step, "addDays", 0),
                            AddHours = StepParamReader.ReadInputInt32(p.Context, p.Step, "addHours", 0),
                            AddMinutes = StepParamReader.ReadInputInt32(p.Context, p.Step, "addMinutes", 0),
                            AddSeconds = StepParamReader.ReadInputInt32(p.Context, p.Step, "addSeconds", 0)
                        });
                    p.SetOutput(value);
                    break;
                }
                default:
                    // An unknown type returns Failed directly, so isSuccess is never written.
                    return StepResult.Failed("Unsupported compute time type: " + p.Type);
            }

            p.SetIsSuccess(true);
            return StepResult.Success;
        }
        catch (Exception ex)
        {
            return StepResult.Failed(ex.Message);
        }
    }

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, IRuntimeContext context) : base(step, context) { }

        public string Type => StepParamReader.ReadInputString(Context, Step, "type") ?? "endtime";

        public void SetOutput(object? value) => StepParamReader.WriteOutput(Context, Step, "output", value);

        public void SetFormatted(string? value) => StepParamReader.WriteOutput(Context, Step, "formatted", value);

        public void SetIsSuccess(bool value) => StepParamReader.WriteOutput(Context, Step, "isSuccess", value);
    }
}
