/*
 * Runs the dictionary-operation step by packing its inputs into a DictOperationRequest, passing
 * that to DictVariableOperations.Execute, and copying the results back. The operation is parsed
 * from the "type" input, which defaults to "setOriginValue", and the raw key is passed along as
 * well. This method catches no exceptions itself.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Abstractions.Operations.Core;
using Quicker.ActionRuntime.Core.Operations;

namespace Quicker.ActionRuntime.Core.Modules.Dict;

/// <summary>复刻 quicker_sys:dictOperations。</summary>
public sealed class DictOperationStepModule : RuntimeOperationStepModule<DictOperationStepModule.Params>
{
    public const string StepKey = "sys:dictOperations";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        var operationKey = StepParamReader.ReadInputString(p.Context, p.Step, "type") ?? "setOriginValue";
        var request = new DictOperationRequest
        {
            Operation = DictVariableOperations.ParseOperation(operationKey),
            OperationKey = operationKey,
            Dict = StepParamReader.ReadInput(p.Context, p.Step, "dict"),
            Key = StepParamReader.ReadInputString(p.Context, p.Step, "key"),
            Value = StepParamReader.ReadInput(p.Context, p.Step, "value"),
            QueryString = StepParamReader.ReadInputString(p.Context, p.Step, "queryString"),
            ReturnEmptyIfKeyNotExist = StepParamReader.ReadInputBoolean(p.Context, p.Step, "returnEmptyIfKeyNotExist", false),
            IgnoreCase = StepParamReader.ReadInputBoolean(p.Context, p.Step, "ignoreCase", false),
            IncludeValue = p.Step.OutputParams.ContainsKey("value")
        };

        var result = DictVariableOperations.Execute(request);
        // Only outputs the step declares are written. Any other outputs the operation produced are
        // dropped.
        foreach (var kv in result.Outputs)
        {
            if (p.Step.OutputParams.ContainsKey(kv.Key))
            {
                StepParamReader.WriteOutput(p.Context, p.Step, kv.Key, kv.Value);
            }
        }

        // isSuccess is written whether or not the operation succeeded. On failure, the step then
        // returns the operation's error message, or a default message when it has none.
        StepParamReader.WriteOutput(p.Context, p.Step, "isSuccess", result.IsSuccess);
        return result.IsSuccess
            ? StepResult.Success
            : StepResult.Failed(result.ErrorMessage ?? "词典操作失败。");
    }

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, IRuntimeContext context) : base(step, context) { }
    }
}
