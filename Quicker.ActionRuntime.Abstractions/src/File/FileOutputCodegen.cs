/*
 * Generates the C# statements for a file-operation step. A single ctx.File.Operate call, built
 * from the step's inputs, goes into a local __fileOp. Optional assignments then copy its success
 * flag and enumerated paths to connected variables. A final statement throws when the operation
 * failed. Because the throw comes after the assignments, connected variables are set even when the
 * step fails. FileOperationOptions and FileOperationResult are the shapes the generated code
 * passes and reads.
 */
namespace Quicker.ActionRuntime.Abstractions.Operations.File;

using System.Collections.Generic;
using Quicker.ActionRuntime.Abstractions.Compilation;
using Quicker.ActionRuntime.Abstractions.Models;

public static class FileOperationOutputCatalog
{
    public static readonly IReadOnlyList<string> FixedOutputKeys = ["isSuccess"];

    public static readonly IReadOnlyList<string> EnumerationOutputKeys = ["files"];

    /// <summary>
    /// The statement order is fixed: the Operate call, then isSuccess, then files, then the failure
    /// check. Each later statement depends on __fileOp being declared first.
    /// </summary>
    public static IReadOnlyList<string> EmitCodegenStatements(ActionStep step)
    {
        ArgumentNullException.ThrowIfNull(step);

        var statements = new List<string>
        {
            BuildOperateLine(step),
        };

        var isSuccessKey = EmitOutputVarKey(step, "isSuccess");
        if (!string.IsNullOrEmpty(isSuccessKey))
        {
            statements.Add(VarAssignmentCodegen.Emit(isSuccessKey, "__fileOp.IsSuccess"));
        }

        var filesKey = EmitOutputVarKey(step, "files");
        if (!string.IsNullOrEmpty(filesKey))
        {
            statements.Add(VarAssignmentCodegen.Emit(filesKey, "__fileOp.EnumeratedPaths"));
        }

        // Throws InvalidOperationException with the result's ErrorMessage, or with a fixed
        // fallback text when ErrorMessage is null.
        statements.Add(
            "if (!__fileOp.IsSuccess) throw new System.InvalidOperationException(__fileOp.ErrorMessage ?? \"文件操作失败。\");");
        return statements;
    }

    /// <summary>
    /// Path and DestinationPath are converted to strings, with null giving an empty string, and
    /// then expanded. SearchPattern is converted but neither defaulted nor expanded.
    /// DestinationPath therefore always receives a string from this code, even when the step has no
    /// dstPath input.
    /// </summary>
    private static string BuildOperateLine(ActionStep step)
    {
        var typeExpr = EmitStepInputExpression(step, "type");
        var pathExpr = EmitStepInputExpression(step, "path");
        var dstPathExpr = EmitStepInputExpression(step, "dstPath");
        // A literal boolean input is fixed as true or false text when the code is generated; a bound
        // variable or a $= expression is read at run time.
        var overwriteExpr = EmitStepInputBoolean(step, "overwrite");
        var searchPatternExpr = EmitStepInputExpression(step, "searchPattern");
        var isAllExpr = EmitStepInputBoolean(step, "isAll");

        return
            $"var __fileOp = ctx.File.Operate(new Quicker.ActionRuntime.Abstractions.Operations.File.FileOperationOptions " +
            $"{{ OperationType = Convert.ToString({typeExpr}) ?? \"\", " +
            $"Path = Quicker.ActionRuntime.Core.RuntimePaths.ExpandPath(Convert.ToString({pathExpr}) ?? \"\"), " +
            $"DestinationPath = Quicker.ActionRuntime.Core.RuntimePaths.ExpandPath(Convert.ToString({dstPathExpr}) ?? \"\"), " +
            $"Overwrite = {overwriteExpr}, " +
            $"SearchPattern = Convert.ToString({searchPatternExpr}), " +
            $"IncludeSubdirectories = {isAllExpr} }});";
    }

    /// <summary>
    /// Returns null for a missing or blank mapping, which EmitCodegenStatements treats as not
    /// connected.
    /// </summary>
    private static string? EmitOutputVarKey(ActionStep step, string outputKey)
    {
        if (!step.OutputParams.TryGetValue(outputKey, out var varKey) || string.IsNullOrWhiteSpace(varKey))
        {
            return null;
        }

        return varKey;
    }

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
            // A plain variable name is read as that variable; any other expression is evaluated.
            return Text.JsonExtractOutputCatalog.EmitStepInputExpression(step, inputKey);
        }

        if (value.StartsWith("$$", StringComparison.Ordinal))
        {
            return $"ctx.Interpolate({CsStringLiteral(value)})";
        }

        return CsStringLiteral(value);
    }

    /// <summary>
    /// A VarKey binding or a $= expression is read at run time by the interpreter's rules
    /// (CompiledProgramBase.ToBool). Otherwise the literal Value is parsed, with bool.TryParse, so
    /// True or false in any letter case work. A missing input, a null input or unparsable text such
    /// as yes all give false.
    /// </summary>
    private static string EmitStepInputBoolean(ActionStep step, string inputKey)
    {
        if (!step.InputParams.TryGetValue(inputKey, out var param) || param is null)
        {
            return "false";
        }

        if (!string.IsNullOrWhiteSpace(param.VarKey) || param.Value?.StartsWith("$=", StringComparison.Ordinal) == true)
        {
            return $"ToBool({EmitStepInputExpression(step, inputKey)})";
        }

        if (!bool.TryParse(param.Value, out var value))
        {
            return "false";
        }

        return value ? "true" : "false";
    }

    private static string CsStringLiteral(string value)
    {
        return "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"")
            .Replace("\r", "\\r").Replace("\n", "\\n") + "\"";
    }
}

/// <summary>
/// Filled by the generated Operate call. DestinationPath and SearchPattern are nullable here, but
/// the generated code always gives DestinationPath a string.
/// </summary>
public sealed class FileOperationOptions
{
    public string OperationType { get; init; } = "";

    public string Path { get; init; } = "";

    public string? DestinationPath { get; init; }

    public bool Overwrite { get; init; }

    public string? SearchPattern { get; init; }

    public bool IncludeSubdirectories { get; init; }
}

/// <summary>
/// Ok sets only the success flag and the optional paths. Fail sets the message and leaves
/// EnumeratedPaths null.
/// </summary>
public sealed class FileOperationResult
{
    public bool IsSuccess { get; init; }

    public string? ErrorMessage { get; init; }

    public IList<string>? EnumeratedPaths { get; init; }

    public static FileOperationResult Ok(IList<string>? enumeratedPaths = null) =>
        new() { IsSuccess = true, EnumeratedPaths = enumeratedPaths };

    public static FileOperationResult Fail(string message) =>
        new() { IsSuccess = false, ErrorMessage = message };
}
