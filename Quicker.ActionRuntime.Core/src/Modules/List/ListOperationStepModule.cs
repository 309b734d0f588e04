/*
 * Runs a list operation chosen by the "type" input, defaulting to "none". The step collects the
 * two lists, position, length, item, pattern and ordering flag from its inputs. It tells
 * ListVariableOperations which of the value, isEmpty, length, index and filterOutItems outputs it
 * declares. It then copies back only the results whose keys the step declares, plus isSuccess. On
 * failure the step fails with the operation's message, or with a default message.
 */
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core.Operations;

namespace Quicker.ActionRuntime.Core.Modules.List;

public sealed class ListOperationStepModule : RuntimeOperationStepModule<ListOperationStepModule.Params>
{
    public const string StepKey = "sys:listOperations";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        // The raw key is kept as OperationKey beside the value parsed from it.
        var operation = StepParamReader.ReadInputString(p.Context, p.Step, "type") ?? "none";
        var result = ListVariableOperations.Execute(new Abstractions.Operations.Core.ListOperationRequest
        {
            Operation = ListVariableOperations.ParseOperation(operation),
            OperationKey = operation,
            List = StepParamReader.ReadInput(p.Context, p.Step, "list"),
            List2 = StepParamReader.ReadInput(p.Context, p.Step, "list2"),
            Pos = StepParamReader.ReadInputInt32(p.Context, p.Step, "pos"),
            Length = StepParamReader.ReadInputInt32(p.Context, p.Step, "length", 1),
            Item = StepParamReader.ReadInputString(p.Context, p.Step, "item"),
            Pattern = StepParamReader.ReadInputString(p.Context, p.Step, "pattern"),
            OrderByScore = StepParamReader.ReadInputBoolean(p.Context, p.Step, "orderByScore"),
            IncludeValue = p.Step.OutputParams.ContainsKey("value"),
            IncludeIsEmpty = p.Step.OutputParams.ContainsKey("isEmpty"),
            IncludeLength = p.Step.OutputParams.ContainsKey("length"),
            IncludeIndex = p.Step.OutputParams.ContainsKey("index"),
            IncludeFilterOutItems = p.Step.OutputParams.ContainsKey("filterOutItems")
        });
        // Keys are not renamed here as in the colour step, so a result key must match the declared
        // output name for OutputParams to find it.
        foreach (var output in result.Outputs)
        {
            if (p.Step.OutputParams.ContainsKey(output.Key))
            {
                StepParamReader.WriteOutput(p.Context, p.Step, output.Key, output.Value);
            }
        }

        // isSuccess is written before the failure return, so a failed operation still leaves false
        // for later steps.
        StepParamReader.WriteOutput(p.Context, p.Step, "isSuccess", result.IsSuccess);
        return result.IsSuccess
            ? StepResult.Success
            : StepResult.Failed(result.ErrorMessage ?? "列表操作失败。");
    }

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, Abstractions.IRuntimeContext context) : base(step, context)
        {
        }
    }
}
