/*
 * Parses the "data" input as JSON through the context's text reader and writes the root token to
 * "rootToken" and the value at each path p0 to p4 to the paired output v0 to v4. Text that is not
 * JSON fails the step.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Abstractions.Operations.Text;

namespace Quicker.ActionRuntime.Core.Modules.Text;

public sealed class JsonExtractStepModule : RuntimeAttributeStepModule<JsonExtractStepModule.Params>
{
    public const string StepKey = "sys:jsonExtract";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        var result = p.Context.Text.JsonExtract(StepParamReader.ReadInput(p.Context, p.Step, "data"), new JsonExtractOptions
        {
            DateAsString = StepParamReader.ReadInputBoolean(p.Context, p.Step, "dateAsString"),
            Paths = JsonExtractOutputCatalog.PathInputKeys.Select(key => (string?)StepParamReader.ReadInputString(p.Context, p.Step, key)).ToArray()
        });
        StepParamReader.WriteOutput(p.Context, p.Step, "rootToken", result.RootToken);
        foreach (var output in JsonExtractOutputCatalog.GetConnectedValueOutputs(p.Step))
        {
            StepParamReader.WriteOutput(p.Context, p.Step, output.ValueOutputKey, result.Values.TryGetValue(output.ValueOutputKey, out var value) ? value : null);
        }

        return StepResult.Success;
    }

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, IRuntimeContext context) : base(step, context)
        {
        }
    }
}
