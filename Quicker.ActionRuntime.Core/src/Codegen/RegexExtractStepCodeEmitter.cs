/*
 * Emits the regex-extract step through RegexExtractOutputCatalog and, at run time, writes a
 * RegexExtractResult into the step's connected outputs. Success and the full match list are
 * written when their keys are connected. Each connected scalar match key is then written from a
 * group column when one exists for it, or else from the scalar match at the same index.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Compilation;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Abstractions.Operations.Text;
using StepOutputs = Quicker.ActionRuntime.Abstractions.Operations.Text.RegexExtractOutputCatalog;

namespace Quicker.ActionRuntime.Core.Codegen;

internal static class RegexExtractOutputRuntime
{
    public static void WriteConnectedOutputs(IRuntimeContext context, ActionStep step, RegexExtractResult result)
    {
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(step);
        ArgumentNullException.ThrowIfNull(result);

        if (step.OutputParams.ContainsKey("isSuccess"))
        {
            StepParamReader.WriteOutput(context, step, "isSuccess", result.IsSuccess);
        }

        if (step.OutputParams.ContainsKey("matches"))
        {
            StepParamReader.WriteOutput(context, step, "matches", result.Matches);
        }

        // ScalarMatches is read by the key's position in ScalarMatchOutputKeys. Both must
        // therefore hold entries in the same order for every key that lacks a group column.
        for (var index = 0; index < StepOutputs.ScalarMatchOutputKeys.Count; index++)
        {
            var outputKey = StepOutputs.ScalarMatchOutputKeys[index];
            if (!step.OutputParams.TryGetValue(outputKey, out var targetVar))
            {
                continue;
            }

            if (result.GroupColumns.TryGetValue(outputKey, out var columnValues))
            {
                StepParamReader.WriteOutput(context, step, outputKey, columnValues);
            }
            else
            {
                StepParamReader.WriteOutput(context, step, outputKey, result.ScalarMatches[index]);
            }
        }
    }
}

public sealed class RegexExtractStepCodeEmitter : IStepCodeEmitter
{
    public string StepRunnerKey => "sys:regexExtract";

    public IReadOnlyList<string> EmitStatements(ActionStep step)
    {
        ArgumentNullException.ThrowIfNull(step);
        return StepOutputs.EmitCodegenStatements(step);
    }
}
