/*
 * Builds a SHA-256 fingerprint of an action's variables and step tree, so an unchanged program
 * gets the same compile cache key. Compute writes the variables as a sorted text record.
 * AppendSteps and AppendStep then recurse through the steps, writing each step's fields, its
 * sorted input and output parameters and its nested branch lists. The whole text is hashed and
 * returned as uppercase hex.
 */
using System.Security.Cryptography;
using System.Text;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Core.Compilation;

/// <summary>
/// Stable hash for a compiled-program cache key.
/// </summary>
internal static class ProgramCompileFingerprint
{
    public static string Compute(IList<ActionStep> steps, IList<ActionVariable>? variables = null)
    {
        // Steps are required, but a null or empty variable list adds nothing, so both give the
        // same fingerprint.
        ArgumentNullException.ThrowIfNull(steps);
        var builder = new StringBuilder();
        if (variables != null && variables.Count > 0)
        {
            // Sorting keys without regard to case makes the text independent of the order in which
            // variables are listed.
            foreach (var variable in variables.OrderBy(item => item.Key, StringComparer.OrdinalIgnoreCase))
            {
                builder.Append("var|")
                    .Append(variable.Key)
                    .Append('|')
                    .Append(variable.Type)
                    .Append('|')
                    .Append(variable.DefaultValue ?? string.Empty)
                    .Append('|');
            }
        }

        AppendSteps(builder, steps);
        var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(builder.ToString()));
        return Convert.ToHexString(bytes);
    }

    private static void AppendSteps(StringBuilder builder, IList<ActionStep>? steps)
    {
        if (steps == null)
        {
            return;
        }

        for (var index = 0; index < steps.Count; index++)
        {
            // Writing the index ties each step to its position, so reordering steps changes the
            // hash.
            builder.Append("idx|").Append(index).Append('|');
            AppendStep(builder, steps[index]);
        }
    }

    private static void AppendStep(StringBuilder builder, ActionStep step)
    {
        // For example, an enabled step with runner key Delay and DelayMs 0 writes
        // "step|Delay|False|0|".
        builder.Append("step|")
            .Append(step.StepRunnerKey)
            .Append('|')
            .Append(step.Disabled)
            .Append('|')
            .Append(step.DelayMs)
            .Append('|');

        foreach (var pair in step.InputParams.OrderBy(item => item.Key, StringComparer.OrdinalIgnoreCase))
        {
            var param = pair.Value;
            builder.Append("in|")
                .Append(pair.Key)
                .Append('|')
                .Append(param?.VarKey ?? string.Empty)
                .Append('|')
                .Append(param?.Value ?? string.Empty)
                .Append('|');
        }

        foreach (var pair in step.OutputParams.OrderBy(item => item.Key, StringComparer.OrdinalIgnoreCase))
        {
            builder.Append("out|")
                .Append(pair.Key)
                .Append('|')
                .Append(pair.Value)
                .Append('|');
        }

        AppendSteps(builder, step.IfSteps);
        // These markers separate the two branch lists, so moving a step from the if branch to the
        // else branch yields different text.
        builder.Append("else|");
        AppendSteps(builder, step.ElseSteps);
        builder.Append("end|");
    }
}
