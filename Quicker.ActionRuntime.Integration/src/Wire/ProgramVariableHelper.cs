/*
 * Makes sure every variable the steps read or write is declared on the action, then applies
 * inferred defaults. Names missing from the declared list (compared case-insensitively) are
 * appended, with written ones marked as outputs, and only after that does the default pass run
 * over all variables, both existing and new.
 */
using System.Collections.Generic;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Integration.Wire;

public static class ProgramVariableHelper
{
    public static void EnsureVariablesDeclared(XAction program)
    {
        ArgumentNullException.ThrowIfNull(program);

        (var inputKeys, var outputKeys) = ProgramVariableCollector.Collect(program);
        program.Variables ??= [];
        // Existing variables with blank keys are left out of the match set, so they never block a
        // new declaration.
        HashSet<string> declared = new(
            program.Variables.Where(static variable => !string.IsNullOrWhiteSpace(variable.Key)).Select(static variable => variable.Key!),
            StringComparer.OrdinalIgnoreCase);

        foreach (var key in inputKeys)
        {
            // Add returns false for names that are already declared, so existing entries are never
            // changed or duplicated.
            if (declared.Add(key))
            {
                program.Variables.Add(new ActionVariable { Key = key });
            }
        }

        foreach (var key in outputKeys)
        {
            if (declared.Add(key))
            {
                program.Variables.Add(new ActionVariable { Key = key, IsOutput = true });
            }
        }

        ApplyInferredDefaults(program);
    }

    private static void ApplyInferredDefaults(XAction program)
    {
        if (program.Variables == null)
        {
            return;
        }

        foreach (var variable in program.Variables)
        {
            if (string.IsNullOrWhiteSpace(variable.Key)
                || variable.Type is not (ActionVarType.String or ActionVarType.Unspecified)
                || !string.IsNullOrEmpty(variable.DefaultValue))
            {
                continue;
            }

            // Only a variable named "total" in any case, typed String (or not typed) and with an empty default,
            // becomes Int with default "0".
            if (variable.Key.Equals("total", StringComparison.OrdinalIgnoreCase))
            {
                variable.Type = ActionVarType.Int;
                variable.DefaultValue = "0";
            }
        }
    }
}
