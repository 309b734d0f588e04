/*
 * Walks an action's steps recursively to gather the variable names they write (output parameters)
 * and read (input variable keys plus names referenced in input values). Collect then removes
 * written names from read ones, so a name that is both set and used is reported only as an output,
 * and it returns both lists sorted case-insensitively.
 */
using System.Collections.Generic;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Integration.Wire;

public static class ProgramVariableCollector
{
    public static (IReadOnlyList<string> Inputs, IReadOnlyList<string> Outputs) Collect(XAction program)
    {
        ArgumentNullException.ThrowIfNull(program);

        HashSet<string> inputs = new(StringComparer.OrdinalIgnoreCase);
        HashSet<string> outputs = new(StringComparer.OrdinalIgnoreCase);
        CollectSteps(program.Steps, inputs, outputs);

        inputs.ExceptWith(outputs);

        return (
            inputs.OrderBy(static key => key, StringComparer.OrdinalIgnoreCase).ToArray(),
            outputs.OrderBy(static key => key, StringComparer.OrdinalIgnoreCase).ToArray());
    }

    /// <summary>
    /// Null step lists are skipped, so steps without branches can be passed through without a
    /// check.
    /// </summary>
    internal static void CollectSteps(IList<ActionStep>? steps, ISet<string> inputs, ISet<string> outputs)
    {
        if (steps == null)
        {
            return;
        }

        foreach (var step in steps)
        {
            CollectStep(step, inputs, outputs);
        }
    }

    private static void CollectStep(ActionStep step, ISet<string> inputs, ISet<string> outputs)
    {
        foreach (var output in step.OutputParams.Values)
        {
            if (!string.IsNullOrWhiteSpace(output))
            {
                _ = outputs.Add(output);
            }
        }

        foreach (var param in step.InputParams.Values)
        {
            if (param is null)
            {
                continue;
            }

            if (!string.IsNullOrWhiteSpace(param.VarKey))
            {
                _ = inputs.Add(param.VarKey);
            }

            // The value text is parsed even when a VarKey is present, so one parameter can add
            // several names.
            ExpressionVariableReferenceParser.CollectFromText(param.Value, inputs);
        }

        // Branch steps fill the same sets, so a name written only inside an else branch still
        // removes it from the inputs of the whole action.
        CollectSteps(step.IfSteps, inputs, outputs);
        CollectSteps(step.ElseSteps, inputs, outputs);
    }
}
