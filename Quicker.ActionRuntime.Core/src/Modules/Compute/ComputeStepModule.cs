/*
 * Evaluates the "expression" input through NumOperations.Compute and writes the value to
 * "output". The expression text is the literal value ("{n} + 1" or "$={n} + 1") or, for a
 * variable-bound input, the variable's text, as on the compiled path.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core.Operations;

namespace Quicker.ActionRuntime.Core.Modules.Compute;

public sealed class ComputeStepModule : RuntimeAttributeStepModule<ComputeStepModule.Params>
{
    public const string StepKey = "sys:compute";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        if (string.IsNullOrWhiteSpace(p.Expression))
        {
            return StepResult.Failed("要计算的表达式为空。");
        }

        StepParamReader.WriteOutput(p.Context, p.Step, "output", NumOperations.Compute(p.Context, p.Expression));
        return StepResult.Success;
    }

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, IRuntimeContext context) : base(step, context)
        {
        }

        public string? Expression => StepParamReader.ReadExpressionText(Context, Step, "expression");
    }
}
