/*
 * Builds one pipe-delimited text from a program's steps and nested sub-programs, hashes it with
 * SHA-256, and returns the hash as an uppercase hex string. Steps are written in list order, each
 * with its index. Input params, output params and sub-programs are written sorted by key or name,
 * ignoring case, so their stored order does not change the text. AppendSteps and AppendSubPrograms
 * call each other and AppendStep to walk if branches, else branches and nested sub-programs to any
 * depth.
 */
using System.Security.Cryptography;
using System.Text;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Core.Compilation;

/// <summary>
/// Computes a stable fingerprint for a runtime program so generated execution plans can be cached safely.
/// </summary>
public static class ActionProgramFingerprint
{
    public static string Compute(XAction program)
    {
        ArgumentNullException.ThrowIfNull(program);

        var builder = new StringBuilder();
        builder.Append("program|");
        AppendSteps(builder, program.Steps);
        AppendSubPrograms(builder, program.SubPrograms);
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(builder.ToString())));
    }

    private static void AppendSubPrograms(StringBuilder builder, IList<SubProgram>? subPrograms)
    {
        // A null sub-program list adds nothing, so it gives the same text as an empty list.
        if (subPrograms == null)
        {
            return;
        }

        foreach (var subProgram in subPrograms.OrderBy(item => item.Name, StringComparer.OrdinalIgnoreCase))
        {
            builder.Append("sub|").Append(subProgram.Name).Append('|');
            AppendSteps(builder, subProgram.Steps);
            AppendSubPrograms(builder, subProgram.SubPrograms);
        }
    }

    private static void AppendSteps(StringBuilder builder, IList<ActionStep>? steps)
    {
        if (steps == null)
        {
            return;
        }

        for (var i = 0; i < steps.Count; i++)
        {
            // The index prefix marks where each step starts. For example, the second step writes
            // "idx|1|step|..." followed by its runner key.
            builder.Append("idx|").Append(i).Append('|');
            AppendStep(builder, steps[i]);
        }
    }

    private static void AppendStep(StringBuilder builder, ActionStep step)
    {
        builder.Append("step|")
            .Append(step.StepRunnerKey).Append('|')
            .Append(step.Disabled).Append('|')
            .Append(step.DelayMs).Append('|');

        // A null param value writes two empty fields, the same text as a value whose VarKey and
        // Value are both empty.
        foreach (var input in step.InputParams.OrderBy(item => item.Key, StringComparer.OrdinalIgnoreCase))
        {
            var value = input.Value;
            builder.Append("in|")
                .Append(input.Key).Append('|')
                .Append(value?.VarKey ?? string.Empty).Append('|')
                .Append(value?.Value ?? string.Empty).Append('|');
        }

        foreach (var output in step.OutputParams.OrderBy(item => item.Key, StringComparer.OrdinalIgnoreCase))
        {
            builder.Append("out|")
                .Append(output.Key).Append('|')
                .Append(output.Value).Append('|');
        }

        AppendSteps(builder, step.IfSteps);
        // The else and end markers keep the branches apart. Without them, one step under if and
        // none under else would give the same text as no steps under if and one under else.
        builder.Append("else|");
        AppendSteps(builder, step.ElseSteps);
        builder.Append("end|");
    }
}
