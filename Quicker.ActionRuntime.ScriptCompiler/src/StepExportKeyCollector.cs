/*
 * Picks the names a program should export, trying three sources in order. First come variables
 * flagged as output, then every output target written by any step, including nested if and else
 * branches. Last come all variable keys. Blank keys are skipped at every stage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.ScriptCompiler;

internal static class StepExportKeyCollector
{
    internal static string[] Collect(IXProgram program)
    {
        ArgumentNullException.ThrowIfNull(program);

        var declaredOutputKeys = program.Variables
            .Where(variable => variable.IsOutput && !string.IsNullOrWhiteSpace(variable.Key))
            .Select(variable => variable.Key)
            .ToArray();
        if (declaredOutputKeys.Length > 0)
        {
            return declaredOutputKeys;
        }

        var outputs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        CollectFromSteps(program.Steps, outputs);

        if (outputs.Count > 0)
        {
            // The set drops case-insensitive duplicates, keeping the first-seen casing. Sorting
            // gives a stable order.
            return outputs.OrderBy(key => key, StringComparer.OrdinalIgnoreCase).ToArray();
        }

        return program.Variables
            .Where(variable => !string.IsNullOrWhiteSpace(variable.Key))
            .Select(variable => variable.Key)
            .ToArray();
    }

    private static void CollectFromSteps(IList<ActionStep>? steps, ISet<string> outputs)
    {
        if (steps is null)
        {
            return;
        }

        foreach (var step in steps)
        {
            foreach (var value in step.OutputParams.Values)
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    outputs.Add(value);
                }
            }

            // Recursion reaches nested branches, and a null branch list returns immediately.
            CollectFromSteps(step.IfSteps, outputs);
            CollectFromSteps(step.ElseSteps, outputs);
        }
    }
}
