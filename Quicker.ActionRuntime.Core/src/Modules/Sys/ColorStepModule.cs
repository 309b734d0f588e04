/*
 * Runs a colour step by reading the operation key, colour text and output format from the step
 * inputs and asking ColorOperations to produce the components that the step declares as outputs.
 * The result's output keys are then mapped to the step's own output names and copied back. An
 * isSuccess flag is also written. The step fails with the operation's error message, or with a
 * default message when the operation gives none.
 */
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core.Operations;

namespace Quicker.ActionRuntime.Core.Modules.Sys;

public sealed class ColorStepModule : RuntimeAttributeStepModule<ColorStepModule.Params>
{
    public const string StepKey = "sys:color";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        // When no "type" input is set, the step falls back to the "fromString" operation; the raw
        // key is also passed through as OperationKey next to its parsed form.
        var typeKey = StepParamReader.ReadInputString(p.Context, p.Step, "type") ?? "fromString";
        // Each Include flag is true only when the step declares an output of that exact name,
        // which tells the operation which components the step wants.
        var result = ColorOperations.Execute(new Abstractions.Operations.Core.ColorRequest
        {
            Operation = ColorOperations.ParseOperation(typeKey),
            OperationKey = typeKey,
            Color = StepParamReader.ReadInputString(p.Context, p.Step, "colorStr"),
            OutputFormat = StepParamReader.ReadInputString(p.Context, p.Step, "format"),
            IncludeTextValue = p.Step.OutputParams.ContainsKey("TextValue"),
            IncludeA = p.Step.OutputParams.ContainsKey("A"),
            IncludeR = p.Step.OutputParams.ContainsKey("R"),
            IncludeG = p.Step.OutputParams.ContainsKey("G"),
            IncludeB = p.Step.OutputParams.ContainsKey("B"),
            IncludeHue = p.Step.OutputParams.ContainsKey("Hue"),
            IncludeHslS = p.Step.OutputParams.ContainsKey("HslS"),
            IncludeHslL = p.Step.OutputParams.ContainsKey("HslL"),
            IncludeHsvS = p.Step.OutputParams.ContainsKey("HsvS"),
            IncludeHsvV = p.Step.OutputParams.ContainsKey("HsvV")
        });
        WriteColorOutputs(p.Context, p.Step, result);
        // isSuccess is written before the failure check, so a failed conversion still records
        // false for later steps.
        StepParamReader.WriteOutput(p.Context, p.Step, "isSuccess", result.IsSuccess);
        return result.IsSuccess
            ? StepResult.Success
            : StepResult.Failed(result.ErrorMessage ?? "颜色处理失败。");
    }

    private static void WriteColorOutputs(Abstractions.IRuntimeContext context, ActionStep step, Abstractions.Operations.Core.ColorResult result)
    {
        foreach (var output in result.Outputs)
        {
            // Result keys are compared in lower case, so "hsls" and "HSLS" both become "HslS";
            // keys not in this table pass through unchanged.
            var outputKey = output.Key.ToLowerInvariant() switch
            {
                "a" => "A",
                "r" => "R",
                "g" => "G",
                "b" => "B",
                "hue" => "Hue",
                "hsls" => "HslS",
                "hsll" => "HslL",
                "hsvs" => "HsvS",
                "hsvv" => "HsvV",
                "textvalue" => "TextValue",
                _ => output.Key
            };
            // Results for outputs the step does not declare are dropped rather than written.
            if (step.OutputParams.ContainsKey(outputKey))
            {
                StepParamReader.WriteOutput(context, step, outputKey, output.Value);
            }
        }
    }

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, Abstractions.IRuntimeContext context) : base(step, context)
        {
        }
    }
}
