/*
 * Compares two inputs as strings through CompareOperations, the same Execute path the numeric
 * module uses, and completes the step with the result.
 */
using Quicker.ActionRuntime.Abstractions.Operations.Core;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core.Operations;

namespace Quicker.ActionRuntime.Core.Modules.Sys;

public sealed class StrCompareStepModule : RuntimeOperationStepModule<StrCompareStepModule.Params>
{
    public const string StepKey = "sys:strCompare";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        // The raw type text is parsed by ParseStringOperation and is also kept as OperationKey
        // next to the parsed value.
        var type = StepParamReader.ReadInputString(p.Context, p.Step, "type");
        // param1 and param2 are read untyped, so they reach the comparison in whatever form they
        // have. CaseSensitive defaults to false when the case input is absent. IsNumeric is fixed
        // at false here and set to true in the numeric module.
        var result = CompareOperations.Execute(new CompareRequest
        {
            Operation = CompareOperations.ParseStringOperation(type),
            OperationKey = type,
            Left = StepParamReader.ReadInput(p.Context, p.Step, "param1"),
            Right = StepParamReader.ReadInput(p.Context, p.Step, "param2"),
            CaseSensitive = StepParamReader.ReadInputBoolean(p.Context, p.Step, "case", false),
            IsNumeric = false,
            IncludeValue = p.Step.OutputParams.ContainsKey("value")
        });
        return Complete(p, result, "字符串比较失败。");
    }

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, IRuntimeContext context) : base(step, context) { }
    }
}
