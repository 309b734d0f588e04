/*
 * Copies the resolved "input" value to the "output" variable unchanged; isSuccess is written by
 * the module base.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Core.Modules.Expr;

public sealed class AssignValueStepModule : RuntimeAttributeStepModule<AssignValueStepModule.Params>
{
    public const string StepKey = "sys:assign";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        StepParamReader.WriteOutput(p.Context, p.Step, "output", StepParamReader.ReadInput(p.Context, p.Step, "input"));
        return StepResult.Success;
    }

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, IRuntimeContext context) : base(step, context)
        {
        }
    }
}
