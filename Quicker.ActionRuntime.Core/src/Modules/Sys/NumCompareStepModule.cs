/*
 * Compares param1 and param2 through the same CompareOperations.Execute as the string module, but
 * parses the type with ParseNumericOperation and sets IsNumeric.
 */
using Quicker.ActionRuntime.Abstractions.Operations.Core;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core.Operations;

namespace Quicker.ActionRuntime.Core.Modules.Sys;

public sealed class NumCompareStepModule : RuntimeOperationStepModule<NumCompareStepModule.Params>
{
    public const string StepKey = "sys:numCompare";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        // The raw type text also travels as OperationKey alongside the parsed operation.
        var type = StepParamReader.ReadInputString(p.Context, p.Step, "type");
        // No case input is read, so CaseSensitive keeps the request's default. Both operands are
        // passed untyped.
        var result = CompareOperations.Execute(new CompareRequest
        {
            Operation = CompareOperations.ParseNumericOperation(type),
            OperationKey = type,
            Left = StepParamReader.ReadInput(p.Context, p.Step, "param1"),
            Right = StepParamReader.ReadInput(p.Context, p.Step, "param2"),
            IsNumeric = true,
            IncludeValue = p.Step.OutputParams.ContainsKey("value")
        });
        return Complete(p, result, "数值比较失败。");
    }

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, IRuntimeContext context) : base(step, context) { }
    }
}
