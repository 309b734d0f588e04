/*
 * Runs the number-process step, chosen by the "operation" input, which defaults to "toString" and
 * is matched case-insensitively. It can format a number, round it to a given number of decimals,
 * or convert an integer string from one base to another. Each branch yields the value written to
 * output. Any exception, including one for an unknown operation, becomes a failed result, and
 * neither output nor isSuccess is written.
 */
using System.Globalization;
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core.Operations;

namespace Quicker.ActionRuntime.Core.Modules.Compute;

/// <summary>复刻 quicker_sys:numberprocess。</summary>
public sealed class NumberProcessStepModule : RuntimeAttributeStepModule<NumberProcessStepModule.Params>
{
    public const string StepKey = "sys:numberprocess";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        try
        {
            // The (object) cast types the whole switch expression as object, so the arms can
            // return different types and still share one variable.
            var result = p.Operation.ToLowerInvariant() switch
            {
                "tostring" => (object)NumOperations.FormatNumber(
                    StepParamReader.ReadInput(p.Context, p.Step, "srcNumber"),
                    StepParamReader.ReadInputString(p.Context, p.Step, "formatString") ?? "G"),
                "tointeger" => NumOperations.RoundNumber(
                    StepParamReader.ReadInput(p.Context, p.Step, "srcNumber"),
                    StepParamReader.ReadInputInt32(p.Context, p.Step, "decimals", 0),
                    StepParamReader.ReadInputString(p.Context, p.Step, "roundingMethod") ?? "Round"),
                "baseconversion" => ConvertBase(p),
                _ => throw new InvalidOperationException("Unsupported number process operation: " + p.Operation)
            };

            p.SetOutput(result);
            p.SetIsSuccess(true);
            return StepResult.Success;
        }
        catch (Exception ex)
        {
            return StepResult.Failed(ex.Message);
        }
    }

    /// <summary>
    /// A srcBase of 0 or less parses srcNumberStr as a plain decimal Int64. Otherwise
    /// Convert.ToInt64(string, base) is used, which accepts only bases 2, 8, 10 and 16;
    /// Convert.ToString has the same limit for dstBase. A missing srcNumberStr reads as "0". For
    /// example, "ff" with srcBase 16 and dstBase 2 parses to 255 and then returns "11111111".
    /// </summary>
    private static string ConvertBase(Params p)
    {
        var strNum = StepParamReader.ReadInputString(p.Context, p.Step, "srcNumberStr") ?? "0";
        var fromBase = StepParamReader.ReadInputInt32(p.Context, p.Step, "srcBase", 0);
        var toBase = StepParamReader.ReadInputInt32(p.Context, p.Step, "dstBase", 10);
        var value = fromBase <= 0
            ? Convert.ToInt64(strNum, CultureInfo.InvariantCulture)
            : Convert.ToInt64(strNum, fromBase);
        return Convert.ToString(value, toBase) ?? "0";
    }

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, IRuntimeContext context) : base(step, context) { }

        public string Operation => StepParamReader.ReadInputString(Context, Step, "operation") ?? "toString";

        public void SetOutput(object? value) => StepParamReader.WriteOutput(Context, Step, "output", value);

        public void SetIsSuccess(bool value) => StepParamReader.WriteOutput(Context, Step, "isSuccess", value);
    }
}
