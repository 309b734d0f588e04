/*
 * Builds C# source fragments, as strings, that step emitters splice into generated code, turning
 * step parameters into expressions that read variables, evaluate expressions or embed literals.
 * Variable reads and writes go through a CompiledVarRegistry when one is passed in or set as the
 * ambient CompiledVarEmitContext.Current, and otherwise fall back to generic ctx calls. Parameters
 * follow one precedence: a bound VarKey wins, a value starting with "$=" is an expression, "$$"
 * marks an interpolated template, and other text is a literal. Literal text is escaped by one
 * shared routine so it compiles as an ordinary C# string.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Quicker.ActionRuntime.Core.Compilation;
using Quicker.ActionRuntime.Core.Modules.Flow;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Core.Codegen;

/// <summary>
/// 步骤发射器共用的表达式/参数 C# 代码片段生成工具。
/// </summary>
internal static class StepCodegenHelper
{
    /// <summary>
    /// An explicit registry takes priority over the ambient one; when both are null, callers fall
    /// back to untyped ctx access.
    /// </summary>
    private static CompiledVarRegistry? ActiveVars(CompiledVarRegistry? vars)
        => vars ?? CompiledVarEmitContext.Current;

    /// <summary>
    /// With no registry, the key count becomes ctx.GetVar("count").
    /// </summary>
    public static string EmitVarGet(string varKey, CompiledVarRegistry? vars = null)
        => ActiveVars(vars)?.EmitGet(varKey) ?? $"ctx.GetVar({CsStringLiteral(varKey)})";

    /// <summary>
    /// With no active registry, the assignment comes from the shared VarAssignmentCodegen instead.
    /// </summary>
    public static string EmitVarSetStatement(string varKey, string valueExpression, CompiledVarRegistry? vars = null)
        => ActiveVars(vars)?.EmitSetStatement(varKey, valueExpression)
           ?? Quicker.ActionRuntime.Abstractions.Compilation.VarAssignmentCodegen.Emit(varKey, valueExpression);

    /// <summary>
    /// The result is always a single statement, wrapped in a list to match the statement-list shape
    /// that emitters return.
    /// </summary>
    public static IReadOnlyList<string> EmitExprAssignStatements(string outputVarKey, string rhsExpression, CompiledVarRegistry? vars = null)
    {
        var registry = ActiveVars(vars);
        return registry is null
            ? [EmitVarSetStatement(outputVarKey, rhsExpression)]
            : [EmitVarSetStatement(outputVarKey, rhsExpression, registry)];
    }

    /// <summary>
    /// 将字符串/表达式输入转换为可求值的 C# 表达式。
    /// </summary>
    public static string EmitInputExpression(ActionStep step, string inputKey, CompiledVarRegistry? vars = null)
    {
        // A missing or null input emits the C# keyword null, not an empty string.
        if (!step.InputParams.TryGetValue(inputKey, out var param) || param is null)
            return "null";

        if (!string.IsNullOrWhiteSpace(param.VarKey))
            return EmitVarGet(param.VarKey, vars);

        var raw = param.Value ?? string.Empty;

        // "$= total" trims to "total", a plain identifier, so it becomes a direct variable read;
        // "$= a + 1" is not an identifier and is evaluated by ctx.Expr.Eval.
        if (raw.StartsWith("$=", StringComparison.Ordinal))
        {
            var expr = raw[2..].Trim();
            if (IsSimpleVarKey(expr))
                return EmitVarGet(expr, vars);

            // Like StepParamReader.ResolveParamValue: the value keeps the type the expression gives.
            return $"ctx.Expr.Eval({CsStringLiteral(expr)})";
        }

        // The raw text, "$$" prefix included, is handed to ctx.Interpolate.
        if (raw.StartsWith("$$", StringComparison.Ordinal))
            return $"ctx.Interpolate({CsStringLiteral(raw)})";

        return CsStringLiteral(raw);
    }

    /// <summary>
    /// Builds the source collection for a loop: a missing input gives an empty collection
    /// expression, and a plain literal is split during generation instead of at run time.
    /// </summary>
    public static string EmitEachInputExpression(ActionStep step, string inputKey = "input", CompiledVarRegistry? vars = null)
    {
        if (!step.InputParams.TryGetValue(inputKey, out var param) || param is null)
            return "[]";

        if (!string.IsNullOrWhiteSpace(param.VarKey))
            return EmitVarGet(param.VarKey, vars);

        var raw = param.Value ?? string.Empty;

        // Unlike EmitInputExpression, a plain identifier after "$=" is not turned into a direct
        // variable read; the text always goes to ctx.Expr.Eval.
        if (raw.StartsWith("$=", StringComparison.Ordinal))
            return $"ctx.Expr.Eval({CsStringLiteral(raw[2..].Trim())})";

        if (raw.StartsWith("$$", StringComparison.Ordinal))
            return $"ctx.Interpolate({CsStringLiteral(raw)})";

        return EmitCompileTimeEachListLiteral(raw);
    }

    private static string EmitCompileTimeEachListLiteral(string raw)
    {
        // The text is split with EachStepModule.ToEnumerable, and each item is baked in as a
        // string literal, giving something like ["a", "b"].
        var items = EachStepModule.ToEnumerable(raw).Cast<object>().ToList();
        if (items.Count == 0)
            return "[]";

        // An item that converts to null becomes an empty string literal.
        var elements = items.Select(item => CsStringLiteral(Convert.ToString(item) ?? string.Empty));
        return $"[{string.Join(", ", elements)}]";
    }

    /// <summary>
    /// Always yields a string-typed expression: a bound variable is passed through Convert.ToString
    /// with "" as fallback, and raw text, even with a "$=" prefix, is embedded verbatim for
    /// EmitComputeRhs to hand to ctx.Expr.Compute.
    /// </summary>
    public static string EmitExpressionInput(ActionStep step, string inputKey, CompiledVarRegistry? vars = null)
    {
        if (!step.InputParams.TryGetValue(inputKey, out var param) || param is null)
            return "\"\"";

        if (!string.IsNullOrWhiteSpace(param.VarKey))
            return $"Convert.ToString({EmitVarGet(param.VarKey, vars)}) ?? \"\"";

        var raw = param.Value ?? string.Empty;
        return CsStringLiteral(raw);
    }

    /// <summary>
    /// Letters here include Unicode letters; "_x1" passes, while "1x" and "a.b" fail and get
    /// evaluated as expressions.
    /// </summary>
    private static bool IsSimpleVarKey(string value)
        => !string.IsNullOrEmpty(value) && (char.IsLetter(value[0]) || value[0] == '_') && value.All(ch => char.IsLetterOrDigit(ch) || ch == '_');

    /// <summary>
    /// Returns an empty string, never null, for a missing or blank output binding.
    /// </summary>
    public static string EmitOutputVarKey(ActionStep step, string outputKey)
    {
        if (!step.OutputParams.TryGetValue(outputKey, out var varKey) || string.IsNullOrWhiteSpace(varKey))
            return string.Empty;
        return varKey;
    }

    /// <summary>
    /// C# 普通字符串字面量（含转义），用于生成的实现代码。
    /// </summary>
    public static string CsStringLiteral(string value)
        => CsEscapedStringLiteral(value);

    /// <summary>
    /// C# 字符串字面量，用于 JSON 文本（与 <see cref="CsStringLiteral"/> 转义规则一致）。
    /// </summary>
    public static string CsJsonStringLiteral(string value)
        => CsEscapedStringLiteral(value);

    /// <summary>
    /// 生成通过 RunStep 执行序列化步骤的调用。
    /// </summary>
    public static string EmitRunStepCall(ActionStep step)
    {
        // The whole step is serialized to JSON and embedded as a string literal, so the generated
        // code rebuilds it with CompiledStepJson.Parse and hands it to ctx.RunStep.
        var stepLiteral = CsJsonStringLiteral(CompiledStepJson.Serialize(step));
        return $"ctx.RunStep(CompiledStepJson.Parse({stepLiteral}))";
    }

    public static string? GetCommentText(ActionStep step)
    {
        // Note takes precedence over a "note" input parameter; whichever is used is trimmed.
        if (!string.IsNullOrWhiteSpace(step.Note))
            return step.Note.Trim();
        if (step.InputParams.TryGetValue("note", out var param)
            && !string.IsNullOrWhiteSpace(param.Value))
            return param.Value.Trim();
        return null;
    }

    public static string? EmitCommentLine(ActionStep step)
    {
        var text = GetCommentText(step);
        if (string.IsNullOrEmpty(text))
            return null;

        // Line breaks collapse to spaces so the whole note stays inside one // comment; "a\r\nb"
        // becomes "// a b".
        var normalized = text.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ').Trim();
        return string.IsNullOrEmpty(normalized) ? null : $"// {normalized}";
    }

    private static string CsEscapedStringLiteral(string value)
    {
        var sb = new StringBuilder("\"");
        foreach (var ch in value)
        {
            switch (ch)
            {
                case '"': sb.Append("\\\""); break;
                case '\\': sb.Append("\\\\"); break;
                case '\n': sb.Append("\\n"); break;
                case '\r': sb.Append("\\r"); break;
                case '\t': sb.Append("\\t"); break;
                default:
                    if (char.IsControl(ch))
                        sb.Append($"\\u{(int)ch:X4}");
                    else
                        sb.Append(ch);
                    break;
            }
        }
        sb.Append('"');
        return sb.ToString();
    }

    /// <summary>
    /// Returns null both for a missing input and for one bound to a variable, so callers only
    /// receive text that is fixed at generation time.
    /// </summary>
    public static string? GetRawParamValue(ActionStep step, string inputKey)
    {
        if (!step.InputParams.TryGetValue(inputKey, out var param) || param is null)
            return null;
        if (!string.IsNullOrWhiteSpace(param.VarKey))
            return null;
        return param.Value;
    }

    /// <summary>
    /// 赋值/循环计次等场景：优先生成编译期原生代码，否则走运行时 Expr。
    /// </summary>
    public static string EmitComputeRhs(ActionStep step, string inputKey = "expression", CompiledVarRegistry? vars = null)
    {
        // Native Int64 code is tried first; a variable-bound input gives raw null and goes
        // straight to the ctx.Expr.Compute call.
        var raw = GetRawParamValue(step, inputKey);
        if (raw is not null
            && NativeExprCodegen.TryEmitInt64(raw, ActiveVars(vars), out var nativeRhs))
        {
            return nativeRhs;
        }

        var argExpr = EmitExpressionInput(step, inputKey, vars);
        return $"ctx.Expr.Compute({argExpr}, true)";
    }

    /// <summary>
    /// Callers compare the returned text with "true" or "false" to tell whether the value is a
    /// constant known during generation.
    /// </summary>
    public static string EmitInputBoolean(ActionStep step, string inputKey, bool defaultValue = false, CompiledVarRegistry? vars = null)
    {
        if (!step.InputParams.TryGetValue(inputKey, out var param) || param is null)
            return defaultValue ? "true" : "false";

        if (!string.IsNullOrWhiteSpace(param.VarKey))
            return $"ToBool({EmitVarGet(param.VarKey, vars)}, {(defaultValue ? "true" : "false")})";

        var raw = param.Value ?? string.Empty;
        if (raw.StartsWith("$=", StringComparison.Ordinal))
        {
            var expr = raw[2..].Trim();
            if (NativeExprCodegen.TryEmitBoolean(expr, ActiveVars(vars), out var native))
                return native;
            return $"ctx.Expr.Bool({CsStringLiteral(expr)})";
        }

        // Unprefixed text also gets a native attempt before bool.TryParse, which accepts "True" or
        // "false" in any case; anything else is evaluated by ctx.Expr.Bool.
        if (NativeExprCodegen.TryEmitBoolean(raw, ActiveVars(vars), out var nativeConst))
            return nativeConst;

        if (bool.TryParse(raw, out var b))
            return b ? "true" : "false";
        return $"ctx.Expr.Bool({CsStringLiteral(raw)})";
    }

    /// <summary>
    /// A missing input yields the default as a literal, and text that parses as a long, such as
    /// "42", is baked in as 42; anything else goes to ctx.Expr.I64.
    /// </summary>
    public static string EmitInputInt64(ActionStep step, string inputKey, long defaultValue = 0, CompiledVarRegistry? vars = null)
    {
        if (!step.InputParams.TryGetValue(inputKey, out var param) || param is null)
            return defaultValue.ToString();

        if (!string.IsNullOrWhiteSpace(param.VarKey))
            return $"ctx.Expr.I64({CsStringLiteral(param.VarKey)})";

        var raw = param.Value ?? string.Empty;
        if (raw.StartsWith("$=", StringComparison.Ordinal))
        {
            var expr = raw[2..].Trim();
            return $"ctx.Expr.I64({CsStringLiteral(expr)})";
        }

        if (long.TryParse(raw, out var l))
            return l.ToString();
        return $"ctx.Expr.I64({CsStringLiteral(raw)})";
    }

    /// <summary>
    /// Returns null instead of a statement when the output is unbound, so callers can skip it.
    /// </summary>
    public static string? EmitSetOutputVarStatement(ActionStep step, string outputKey, string valueExpression, CompiledVarRegistry? vars = null)
    {
        var varKey = EmitOutputVarKey(step, outputKey);
        return string.IsNullOrWhiteSpace(varKey)
            ? null
            : EmitVarSetStatement(varKey, valueExpression, vars);
    }

    /// <summary>
    /// 生成 ctx.Exit 调用：默认退出时不生成额外参数。
    /// </summary>
    public static string EmitExitCall(ActionStep step, CompiledVarRegistry? vars = null)
    {
        var hasReturn = TryEmitStopStringArg(step, "return", vars, out var returnExpr);
        // isError counts only when it resolves to the constant true during generation.
        var returnError = EmitInputBoolean(step, "isError") == "true";
        var hasShowMessage = TryEmitStopStringArg(step, "showMessage", vars, out var showMessageExpr);
        var hasMethod = step.InputParams.TryGetValue("method", out var methodParam) && methodParam is not null;
        var methodExpr = hasMethod ? EmitInputExpression(step, "method") : null;
        // A method of "default" or one that resolves to null is treated as no method.
        var hasNonDefaultMethod = hasMethod
            && methodExpr != "\"default\""
            && methodExpr != "null";

        // With no options set, the call is the bare ctx.Exit(), and a return value alone gives
        // ctx.Exit(expr).
        if (!hasReturn && !returnError && !hasShowMessage && !hasNonDefaultMethod)
            return "ctx.Exit()";

        if (hasReturn && !returnError && !hasShowMessage && !hasNonDefaultMethod)
            return $"ctx.Exit({returnExpr})";

        // Otherwise the return value, or null, is passed positionally and the rest as named
        // arguments; showMessage "hi" alone gives ctx.Exit(null, showMessage: "hi").
        var args = new List<string>();
        if (hasReturn)
            args.Add(returnExpr!);
        else
            args.Add("null");

        if (returnError)
            args.Add("returnError: true");
        if (hasShowMessage)
            args.Add($"showMessage: {showMessageExpr}");
        if (hasNonDefaultMethod)
            args.Add($"method: {methodExpr}");

        return $"ctx.Exit({string.Join(", ", args)})";
    }

    /// <summary>
    /// A bound variable is converted with Convert.ToString, and a blank literal counts as absent so
    /// no argument is added.
    /// </summary>
    private static bool TryEmitStopStringArg(ActionStep step, string inputKey, CompiledVarRegistry? vars, out string? expression)
    {
        expression = null;
        if (!step.InputParams.TryGetValue(inputKey, out var param) || param is null)
            return false;

        if (!string.IsNullOrWhiteSpace(param.VarKey))
        {
            expression = $"Convert.ToString({EmitVarGet(param.VarKey, vars)})";
            return true;
        }

        if (string.IsNullOrWhiteSpace(param.Value))
            return false;

        var raw = param.Value;
        if (raw.StartsWith("$=", StringComparison.Ordinal))
        {
            expression = $"ctx.Expr.Str({CsStringLiteral(raw)})";
            return true;
        }

        expression = CsStringLiteral(raw);
        return true;
    }

    /// <summary>
    /// Named arguments appear only when they differ from their defaults, and the result starts with
    /// ", " for appending after a leading argument; skipErr true with isSuccess bound to ok gives
    /// ", skipErr: true, isSuccessVar: \"ok\"".
    /// </summary>
    public static string EmitGroupRunOptionalArgs(ActionStep step)
    {
        var args = new List<string>();
        if (EmitInputBoolean(step, "skipErr") != "false")
            args.Add($"skipErr: {EmitInputBoolean(step, "skipErr")}");
        if (EmitInputBoolean(step, "useMultiThread") != "false")
            args.Add($"useMultiThread: {EmitInputBoolean(step, "useMultiThread")}");
        if (!string.IsNullOrWhiteSpace(EmitOutputVarKey(step, "isSuccess")))
            args.Add($"isSuccessVar: {CsStringLiteral(EmitOutputVarKey(step, "isSuccess"))}");
        if (!string.IsNullOrWhiteSpace(EmitOutputVarKey(step, "errorMessage")))
            args.Add($"errorMessageVar: {CsStringLiteral(EmitOutputVarKey(step, "errorMessage"))}");

        return args.Count == 0 ? string.Empty : $", {string.Join(", ", args)}";
    }

    /// <summary>
    /// 生成组续步 Finalize 调用参数（未预声明的输出变量按名称传入）。
    /// </summary>
    public static string EmitGroupFinalizeOptionalArgs(ActionStep step)
        => BuildGroupFinalizeRuntimeArgs(step, CompiledVarEmitContext.Current, includeLeadingComma: true);

    /// <summary>
    /// Outputs the registry declares are written directly by generated statements based on
    /// ctx.StopFlag, while undeclared ones are passed by name to CompiledGroupSupport.Finalize
    /// through BuildGroupFinalizeRuntimeArgs.
    /// </summary>
    public static IReadOnlyList<string> EmitGroupFinalizeStatements(ActionStep step, string indent, CompiledVarRegistry? vars = null)
    {
        var registry = ActiveVars(vars);
        var statements = new List<string>();
        var skipErrorExpr = EmitInputBoolean(step, "skipErr");
        var isSuccessVarKey = EmitOutputVarKey(step, "isSuccess");
        var errorMessageVarKey = EmitOutputVarKey(step, "errorMessage");

        if (registry is not null
            && !string.IsNullOrWhiteSpace(isSuccessVarKey)
            && registry.TryGetProperty(isSuccessVarKey, out _))
        {
            statements.Add($"{indent}{EmitVarSetStatement(isSuccessVarKey, "ctx.StopFlag == ActionStopFlag.NoStop", registry)}");
        }

        // The error message is written only when skipErr is not the constant false and the stop
        // flag is one of the three listed.
        if (registry is not null
            && !string.IsNullOrWhiteSpace(errorMessageVarKey)
            && registry.TryGetProperty(errorMessageVarKey, out _)
            && skipErrorExpr != "false")
        {
            statements.Add($"{indent}if (ctx.StopFlag != ActionStopFlag.NoStop");
            statements.Add($"{indent}    && ctx.StopFlag is ActionStopFlag.UserCancel");
            statements.Add($"{indent}        or ActionStopFlag.OperationFailed");
            statements.Add($"{indent}        or ActionStopFlag.StopFromCode)");
            statements.Add($"{indent}{{");
            statements.Add($"{indent}    {EmitVarSetStatement(errorMessageVarKey, "CompiledGroupSupport.StopReason(ctx)", registry)}");
            statements.Add($"{indent}}}");
        }

        // Finalize is emitted only when it has work left: skipErr is on or an output is not
        // declared in the registry.
        var finalizeArgs = BuildGroupFinalizeRuntimeArgs(step, registry, includeLeadingComma: false);
        if (finalizeArgs.Length > 0)
            statements.Add($"{indent}CompiledGroupSupport.Finalize(ctx{finalizeArgs});");

        return statements;
    }

    public static string EmitSubProgramNameLiteral(ActionStep step)
    {
        if (!step.InputParams.TryGetValue("subProgram", out var param) || param is null)
            return "\"\"";
        // A literal name takes precedence over a variable binding.
        if (!string.IsNullOrWhiteSpace(param.Value))
            return CsStringLiteral(param.Value);
        return $"Convert.ToString({EmitVarGet(param.VarKey!)}) ?? \"\"";
    }

    public static string? EmitSubProgramInputsLiteral(ActionStep step, CompiledVarRegistry? vars = null)
    {
        // Inputs keyed "var:x" feed program variable x, sorted case-insensitively so the emitted
        // order is stable; var:b and var:A give new() { ["A"] = …, ["b"] = … }.
        var pairs = step.InputParams
            .Where(pair => pair.Key.StartsWith("var:", StringComparison.OrdinalIgnoreCase))
            .OrderBy(pair => pair.Key, StringComparer.OrdinalIgnoreCase)
            .Select(pair =>
            {
                var name = pair.Key["var:".Length..];
                var expr = EmitParamValue(pair.Value, vars);
                return $"[{CsStringLiteral(name)}] = {expr}";
            })
            .ToList();

        return pairs.Count == 0 ? null : $"new() {{ {string.Join(", ", pairs)} }}";
    }

    public static (string? PropertyName, string? Literal) EmitSubProgramOutputsArg(ActionStep step)
    {
        var pairs = step.OutputParams
            .Where(pair => pair.Key.StartsWith("var:", StringComparison.OrdinalIgnoreCase)
                && !string.IsNullOrWhiteSpace(pair.Value))
            .OrderBy(pair => pair.Key, StringComparer.OrdinalIgnoreCase)
            .Select(pair => (ProgramVarName: pair.Key["var:".Length..], LocalVarKey: pair.Value))
            .ToList();

        if (pairs.Count == 0)
            return (null, null);

        // If every output maps to a local of the same name, ignoring case, the shorter outs list
        // is emitted; a single mismatch, such as var:x mapped to y, switches every entry to an
        // outputMap dictionary.
        var sameNames = pairs.All(pair => string.Equals(pair.ProgramVarName, pair.LocalVarKey, StringComparison.OrdinalIgnoreCase));
        if (sameNames)
        {
            var sameLiterals = pairs.Select(pair => CsStringLiteral(pair.ProgramVarName));
            return ("outs", $"[{string.Join(", ", sameLiterals)}]");
        }

        var mapEntries = pairs.Select(pair => $"[{CsStringLiteral(pair.ProgramVarName)}] = {CsStringLiteral(pair.LocalVarKey)}");
        return ("outputMap", $"new() {{ {string.Join(", ", mapEntries)} }}");
    }

    public static string EmitCallSubStatement(ActionStep step, CompiledVarRegistry? vars = null)
    {
        var subProgram = EmitSubProgramNameLiteral(step);
        var inputs = EmitSubProgramInputsLiteral(step, vars);
        var (outputProperty, outputLiteral) = EmitSubProgramOutputsArg(step);

        // The subprogram name is the only positional argument; inputs and outputs are named and
        // left out when empty.
        var args = new List<string> { subProgram };
        if (inputs is not null)
            args.Add($"inputs: {inputs}");
        if (outputProperty is not null && outputLiteral is not null)
            args.Add($"{outputProperty}: {outputLiteral}");

        return $"ctx.Flow.CallSub({string.Join(", ", args)});";
    }

    /// <summary>
    /// Follows the same precedence as EmitInputExpression, but takes a parameter object that is
    /// already resolved.
    /// </summary>
    private static string EmitParamValue(ActionStepParam? param, CompiledVarRegistry? vars)
    {
        if (param is null) return "null";
        if (!string.IsNullOrWhiteSpace(param.VarKey)) return EmitVarGet(param.VarKey, vars);
        var raw = param.Value ?? string.Empty;
        if (raw.StartsWith("$=", StringComparison.Ordinal))
        {
            var expr = raw[2..].Trim();
            return IsSimpleVarKey(expr) ? EmitVarGet(expr, vars) : $"ctx.Expr.Eval({CsStringLiteral(expr)})";
        }

        if (raw.StartsWith("$$", StringComparison.Ordinal))
            return $"ctx.Interpolate({CsStringLiteral(raw)})";
        return CsStringLiteral(raw);
    }

    private static string BuildGroupFinalizeRuntimeArgs(
        ActionStep step,
        CompiledVarRegistry? registry,
        bool includeLeadingComma)
    {
        var args = new List<string>();
        var skipErr = EmitInputBoolean(step, "skipErr");
        if (skipErr != "false")
            args.Add($"skipErr: {skipErr}");

        var isSuccessKey = EmitOutputVarKey(step, "isSuccess");
        // Outputs the registry declares are left out here because EmitGroupFinalizeStatements
        // handles them as properties; with no registry, every bound output is passed by name.
        if (!string.IsNullOrWhiteSpace(isSuccessKey)
            && (registry is null || !registry.TryGetProperty(isSuccessKey, out _)))
        {
            args.Add($"isSuccessVar: {CsStringLiteral(isSuccessKey)}");
        }

        var errorKey = EmitOutputVarKey(step, "errorMessage");
        if (!string.IsNullOrWhiteSpace(errorKey)
            && (registry is null || !registry.TryGetProperty(errorKey, out _)))
        {
            args.Add($"errorMessageVar: {CsStringLiteral(errorKey)}");
        }

        // With nothing to pass, the result is empty so the caller omits the Finalize arguments.
        if (args.Count == 0)
            return string.Empty;

        return includeLeadingComma ? $", {string.Join(", ", args)}" : $", {string.Join(", ", args)}";
    }
}
