/*
 * Copies an operation's outputs into the variables a step maps them to. Each output is first
 * written under its own name. Then, through a fixed alias table, a result's "text" value goes into
 * the step's "output" and "outputEncoded" slots when the step declares them.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Abstractions.Operations;
namespace Quicker.ActionRuntime.Core;

internal static class StepModuleOutputs
{
    /// <summary>Host action output name → module output names (tried after the name itself).</summary>
    private static readonly Dictionary<string, string[]> HostOutputAliases =
        new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            ["text"] = new[] { "output", "outputEncoded" },
        };

    public static void WriteConditionalOutputs(
        IRuntimeContext context,
        ActionStep step,
        OperationResultBase result)
    {
        var handled = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var kv in result.Outputs)
        {
            // Outputs the step does not declare are dropped.
            if (!step.OutputParams.ContainsKey(kv.Key))
            {
                continue;
            }

            StepParamReader.WriteOutput(context, step, kv.Key, kv.Value);
            handled.Add(kv.Key);
        }

        foreach (var alias in HostOutputAliases)
        {
            if (!result.Outputs.TryGetValue(alias.Key, out var value))
            {
                continue;
            }

            foreach (var outKey in alias.Value)
            {
                // A slot already written under its own name keeps that value; a result holding
                // both "text" and "output" writes "output" from its own entry, not from "text".
                if (handled.Contains(outKey) || !step.OutputParams.ContainsKey(outKey))
                {
                    continue;
                }

                StepParamReader.WriteOutput(context, step, outKey, value);
                handled.Add(outKey);
            }
        }
    }

    /// <summary>Module outputs declared as <c>text</c>, <c>output</c>, or <c>outputEncoded</c> on the host step.</summary>
    internal static bool StepRequestsHostTextOutput(ActionStep step) =>
        step.OutputParams.ContainsKey("text")
        || step.OutputParams.ContainsKey("output")
        || step.OutputParams.ContainsKey("outputEncoded");
}
