/*
 * Generates the C# statements for a path-check step. One statement calls ctx.File.CheckPath on the
 * step's path input and keeps the result in a local. Then one assignment per connected output
 * copies a property of that result into a variable. EmitCodegenStatements drives the whole flow:
 * GetConnectedOutputs filters the fixed binding table by the step's output map, and
 * the JSON catalog's EmitStepInputExpression turns the path input into a C# expression.
 */
namespace Quicker.ActionRuntime.Abstractions.Operations.File;

using System.Collections.Generic;
using System.Linq;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Abstractions.Compilation;

public sealed class CheckPathOutputBinding
{
    public required string StepOutputKey { get; init; }

    public required string ResultProperty { get; init; }
}

public readonly struct CheckPathConnectedOutput(CheckPathOutputBinding binding, string varKey)
{
    public CheckPathOutputBinding Binding { get; } = binding;

    public string VarKey { get; } = varKey;
}

public static class CheckPathOutputCatalog
{
    /// <summary>
    /// ResultProperty names are spliced into generated code as plain text, so each must match a
    /// property of the result type, or the generated code fails to compile.
    /// </summary>
    public static IReadOnlyList<CheckPathOutputBinding> All { get; } =
    [
        Bind("isExists", "Exists"),
        Bind("isFile", "IsFile"),
        Bind("isFolder", "IsFolder"),
        Bind("fileLength", "FileLength"),
        Bind("createTime", "CreateTime"),
        Bind("editTime", "EditTime"),
        Bind("isReadonly", "IsReadonly"),
        Bind("isHidden", "IsHidden"),
        Bind("isSystem", "IsSystem"),
        Bind("fileCount", "FileCount"),
        Bind("totalLength", "TotalLength"),
    ];

    /// <summary>
    /// Yields, in table order, only the outputs mapped to a non-blank variable key.
    /// </summary>
    public static IEnumerable<CheckPathConnectedOutput> GetConnectedOutputs(ActionStep step)
    {
        ArgumentNullException.ThrowIfNull(step);

        foreach (var binding in All)
        {
            if (step.OutputParams.TryGetValue(binding.StepOutputKey, out var varKey)
                && !string.IsNullOrWhiteSpace(varKey))
            {
                yield return new CheckPathConnectedOutput(binding, varKey);
            }
        }
    }

    /// <summary>
    /// resultVariable defaults to pathCheck, but EmitCodegenStatements passes __pathCheck, the
    /// local its first statement declares.
    /// </summary>
    public static string EmitSetVarStatement(
        CheckPathConnectedOutput output,
        string resultVariable = "pathCheck")
    {
        var value = $"{resultVariable}.{output.Binding.ResultProperty}";
        return VarAssignmentCodegen.Emit(output.VarKey, value);
    }

    public static IReadOnlyList<string> EmitCodegenStatements(ActionStep step)
    {
        ArgumentNullException.ThrowIfNull(step);

        var pathExpression = Text.JsonExtractOutputCatalog.EmitStepInputExpression(step, "path");
        // Directory stats are requested if fileCount or totalLength is present as a key in
        // OutputParams at all. This holds even when its variable key is blank, although
        // GetConnectedOutputs would then emit no assignment for it.
        var includeDirectoryStats =
            step.OutputParams.ContainsKey("fileCount") ||
            step.OutputParams.ContainsKey("totalLength");

        // The path input is converted to a string, with null becoming an empty string, and
        // expanded by RuntimePaths.ExpandPath before the check. The doubled braces produce literal
        // braces in the emitted object initializer.
        var statements = new List<string>
        {
            $"var __pathCheck = ctx.File.CheckPath(Quicker.ActionRuntime.Core.RuntimePaths.ExpandPath(Convert.ToString({pathExpression}) ?? \"\"), new Quicker.ActionRuntime.Abstractions.Operations.File.PathCheckOptions {{ IncludeDirectoryStats = {(includeDirectoryStats ? "true" : "false")} }});",
        };
        // The assignments come after the declaring statement so they can read __pathCheck. With no
        // connected outputs, the list holds only the CheckPath call.
        statements.AddRange(GetConnectedOutputs(step).Select(output => EmitSetVarStatement(output, "__pathCheck")));
        return statements;
    }

    /// <summary>
    /// Precedence, in order: a missing or null input gives the literal null; a non-blank VarKey
    /// reads that variable; a value starting with $= reads the variable named by the rest, trimmed,
    /// so "$= p " gives ctx.GetVar("p"); a value starting with $$ is interpolated whole, prefix
    /// included; anything else becomes a string literal.
    /// </summary>
    private static string EmitStepInputExpression(ActionStep step, string inputKey)
    {
        if (!step.InputParams.TryGetValue(inputKey, out var param) || param is null)
        {
            return "null";
        }

        if (!string.IsNullOrWhiteSpace(param.VarKey))
        {
            return $"ctx.GetVar({CsStringLiteral(param.VarKey)})";
        }

        var value = param.Value ?? string.Empty;
        if (value.StartsWith("$=", StringComparison.Ordinal))
        {
            return $"ctx.GetVar({CsStringLiteral(value[2..].Trim())})";
        }

        if (value.StartsWith("$$", StringComparison.Ordinal))
        {
            return $"ctx.Interpolate({CsStringLiteral(value)})";
        }

        return CsStringLiteral(value);
    }

    private static CheckPathOutputBinding Bind(string stepOutputKey, string resultProperty) => new()
    {
        StepOutputKey = stepOutputKey,
        ResultProperty = resultProperty,
    };

    /// <summary>
    /// Escapes only backslash and double quote. The backslash is escaped first so the backslashes
    /// added for quotes are not doubled again, e.g. C:\a"b becomes "C:\\a\"b".
    /// </summary>
    private static string CsStringLiteral(string value)
    {
        return "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
    }
}
