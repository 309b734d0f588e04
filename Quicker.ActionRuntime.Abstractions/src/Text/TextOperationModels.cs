/*
 * Holds option types for text steps and generates C# statements for a JSON extraction step.
 * EmitCodegenStatements reads the step's inputs and connected outputs and emits one call to
 * ctx.Text.JsonExtract that stores its result in __jsonExtract. That call is followed by
 * assignments copying RootToken, a success flag and each connected path value into the step's
 * output variables. Path slots p0 to p4 pair by index with value outputs v0 to v4, and a path
 * expression is emitted only when its value output is wired to a variable.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quicker.ActionRuntime.Abstractions.Operations.Text;

public sealed class SplitStringOptions
{
    public string Separator { get; init; } = ",";
    public bool EscapeSeparator { get; init; }
    public bool MultiSeparator { get; init; }
    public bool RemoveEmpty { get; init; } = true;
}

public sealed class StringReplaceOptions
{
    public string Mode { get; init; } = "single";
    public string Old { get; init; } = "";
    public string New { get; init; } = "";
    public bool EscapeOld { get; init; }
    public bool ReplaceEscapes { get; init; }
    public string? BatchReplaceData { get; init; }
    public bool UseRegex { get; init; }
    public bool IgnoreCase { get; init; }
    public bool SingleLine { get; init; }
    public bool MultiLine { get; init; }
}

public sealed class RegexExtractOptions
{
    public string Pattern { get; init; } = "";
    public RegexExtractOperation Operation { get; init; }
    public bool IgnoreCase { get; init; }
    public bool SingleLine { get; init; }
    public bool MultiLine { get; init; }
    public bool RightToLeft { get; init; }
}

public sealed class JsonExtractOptions
{
    public IReadOnlyList<string?> Paths { get; init; } = System.Array.Empty<string?>();
    public bool DateAsString { get; init; }
}

public sealed class JsonExtractResult
{
    public object? RootToken { get; init; }
    public IReadOnlyDictionary<string, object?> Values { get; init; } =
        new Dictionary<string, object?>(System.StringComparer.OrdinalIgnoreCase);
}

public static class JsonExtractOutputCatalog
{
    public static IEnumerable<JsonExtractConnectedOutput> GetConnectedValueOutputs(
        Models.ActionStep step)
    {
        // Because this method is an iterator, the check runs only when enumeration starts, not at
        // the call.
        System.ArgumentNullException.ThrowIfNull(step);
        // Relies on PathInputKeys and ValueOutputKeys having the same length and order, so that
        // slot i pairs pi with vi.
        for (var i = 0; i < PathInputKeys.Count; i++)
        {
            var valueKey = ValueOutputKeys[i];
            // Skips slots whose value output is missing or blank; for example, with only v2 mapped
            // to the variable "name", the single result is (p2, v2, name).
            if (!step.OutputParams.TryGetValue(valueKey, out var varKey) ||
                string.IsNullOrWhiteSpace(varKey))
            {
                continue;
            }

            yield return new JsonExtractConnectedOutput(PathInputKeys[i], valueKey, varKey);
        }
    }

    public static string EmitSetVarFromResult(string varKey, string resultExpression) =>
        Compilation.VarAssignmentCodegen.Emit(varKey, resultExpression);

    public static IReadOnlyList<string> EmitCodegenStatements(Models.ActionStep step)
    {
        System.ArgumentNullException.ThrowIfNull(step);

        var statements = new List<string>();
        var dataExpression = EmitStepInputExpression(step, "data");
        // Unconnected slots pass null, so with only v1 connected the array is null, the expression
        // for p1, null, null, null, which keeps positions aligned with v0 to v4.
        var pathArguments = PathInputKeys.Select((key, index) =>
        {
            return step.OutputParams.TryGetValue(ValueOutputKeys[index], out var varKey) &&
                   !string.IsNullOrWhiteSpace(varKey)
                ? EmitStepInputExpression(step, key)
                : "null";
        }).ToArray();
        var dateAsString = EmitStepInputBoolean(step, "dateAsString");
        // Each path expression is wrapped in Convert.ToString so that whatever it yields becomes
        // an element of the string?[] Paths array.
        statements.Add(
            "var __jsonExtract = ctx.Text.JsonExtract(" +
            dataExpression +
            ", new Quicker.ActionRuntime.Abstractions.Operations.Text.JsonExtractOptions { DateAsString = " +
            dateAsString +
            ", Paths = new string?[] { " + string.Join(", ", pathArguments.Select(expr => "Convert.ToString(" + expr + ")")) + " } });");

        if (step.OutputParams.TryGetValue("rootToken", out var rootTokenKey) &&
            !string.IsNullOrWhiteSpace(rootTokenKey))
        {
            statements.Add(EmitSetVarFromResult(rootTokenKey, "__jsonExtract.RootToken"));
        }

        if (step.OutputParams.TryGetValue("isSuccess", out var isSuccessKey) &&
            !string.IsNullOrWhiteSpace(isSuccessKey))
        {
            // Emits the literal true, not a value read from the result.
            statements.Add(EmitSetVarFromResult(isSuccessKey, "true"));
        }

        foreach (var connected in GetConnectedValueOutputs(step))
        {
            // Looks the index up case-insensitively, then writes the key taken from
            // ValueOutputKeys, so the generated Values lookup uses the canonical key such as "v3".
            var index = ValueOutputKeys
                .Select((key, i) => (key, i))
                .First(item => string.Equals(item.key, connected.ValueOutputKey, StringComparison.OrdinalIgnoreCase)).i;
            statements.Add(EmitSetVarFromResult(
                connected.VarKey,
                "__jsonExtract.Values.GetValueOrDefault(" + CsStringLiteral(ValueOutputKeys[index]) + ")"));
        }

        return statements;
    }

    internal static string EmitStepInputExpression(Models.ActionStep step, string inputKey)
    {
        // A missing or null input becomes the literal null in the generated code.
        if (!step.InputParams.TryGetValue(inputKey, out var param) || param is null)
        {
            return "null";
        }

        // A bound variable takes precedence over any literal Value.
        if (!string.IsNullOrWhiteSpace(param.VarKey))
        {
            return "ctx.GetVar(" + CsStringLiteral(param.VarKey) + ")";
        }

        var value = param.Value ?? string.Empty;
        // For example, "$= count " becomes ctx.GetVar("count"), with the name trimmed after the
        // two-character prefix; any other expression, such as "$={pat}", is evaluated.
        if (value.StartsWith("$=", StringComparison.Ordinal))
        {
            var expression = value[2..].Trim();
            return expression.Length > 0 && (char.IsLetter(expression[0]) || expression[0] == '_') && expression.All(ch => char.IsLetterOrDigit(ch) || ch == '_')
                ? "ctx.GetVar(" + CsStringLiteral(expression) + ")"
                : "ctx.Expr.Eval(" + CsStringLiteral(expression) + ")";
        }

        // The whole text, prefix included, is handed to ctx.Interpolate at run time.
        if (value.StartsWith("$$", StringComparison.Ordinal))
        {
            return "ctx.Interpolate(" + CsStringLiteral(value) + ")";
        }

        return CsStringLiteral(value);
    }

    internal static string EmitStepInputBoolean(Models.ActionStep step, string inputKey)
    {
        if (!step.InputParams.TryGetValue(inputKey, out var param) || param is null)
        {
            return "false";
        }

        // A bound variable or a $= expression is read at run time by the interpreter's rules
        // (CompiledProgramBase.ToBool).
        if (!string.IsNullOrWhiteSpace(param.VarKey) || param.Value?.StartsWith("$=", StringComparison.Ordinal) == true)
        {
            return "ToBool(" + EmitStepInputExpression(step, inputKey) + ")";
        }

        // Anything bool.TryParse rejects, including null or "yes", yields false; "TRUE" parses to
        // true because TryParse ignores case.
        if (!bool.TryParse(param.Value, out var value))
        {
            return "false";
        }

        return value ? "true" : "false";
    }

    internal static string CsStringLiteral(string value)
    {
        // Backslashes are escaped first so the backslashes added for quotes and line breaks are
        // not doubled; for example, a"b\c becomes "a\"b\\c".
        return "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"")
            .Replace("\r", "\\r").Replace("\n", "\\n") + "\"";
    }

    public static readonly IReadOnlyList<string> PathInputKeys =
        new[]
        {
            "p0",
            "p1",
            "p2",
            "p3",
            "p4"
        };

    public static readonly IReadOnlyList<string> ValueOutputKeys =
        new[]
        {
            "v0",
            "v1",
            "v2",
            "v3",
            "v4"
        };

    public static readonly IReadOnlyList<string> FixedOutputKeys =
        new[]
        {
            "rootToken",
            "isSuccess"
        };
}

public readonly struct JsonExtractConnectedOutput
{
    public JsonExtractConnectedOutput(string pathInputKey, string valueOutputKey, string varKey)
    {
        PathInputKey = pathInputKey;
        ValueOutputKey = valueOutputKey;
        VarKey = varKey;
    }

    public string PathInputKey { get; }

    public string ValueOutputKey { get; }

    public string VarKey { get; }
}
