/*
 * Works on the path text in the "path" input, by the operation the "type" input names: pathBreak
 * splits it into name, nameNoExt, directory and extension; changeExtension swaps its extension;
 * pathMerge joins it with path2 to path4; pathReplace swaps its folder, file name, name without
 * extension or extension for the non-empty ones of newDir, newFileName, newFileNameWithoutExt and
 * newExtension. The resulting path goes to "resultPath". Only the declared outputs are produced,
 * and an unknown type fails the step.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Abstractions.Operations.Core;

namespace Quicker.ActionRuntime.Core.Modules.Sys;

public sealed class PathExtractionStepModule : RuntimeOperationStepModule<PathExtractionStepModule.Params>
{
    public const string StepKey = "sys:pathExtraction";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        var type = StepParamReader.ReadInputString(p.Context, p.Step, "type");
        // Enum.TryParse ignores case, so "pathbreak" and "PathBreak" both parse. It also accepts
        // numeric text such as "42", which IsDefined then rejects. A null or unparsable type never
        // reaches Execute.
        if (!Enum.TryParse<PathExtractionKind>(type, true, out var operation) || !Enum.IsDefined(operation) || operation == PathExtractionKind.Unsupported)
        {
            return StepResult.Failed($"不支持的路径操作：{type ?? "(empty)"}");
        }

        // OperationKey keeps the raw input text next to the parsed value. A missing path becomes
        // an empty string, while the other inputs stay null when absent. Each Include flag is true
        // when the step declares that output key.
        var result = Execute(new PathExtractionRequest
        {
            Operation = operation,
            OperationKey = type,
            Path = StepParamReader.ReadInputString(p.Context, p.Step, "path") ?? string.Empty,
            Path2 = StepParamReader.ReadInputString(p.Context, p.Step, "path2"),
            Path3 = StepParamReader.ReadInputString(p.Context, p.Step, "path3"),
            Path4 = StepParamReader.ReadInputString(p.Context, p.Step, "path4"),
            NewExtension = StepParamReader.ReadInputString(p.Context, p.Step, "newExtension"),
            NewFileName = StepParamReader.ReadInputString(p.Context, p.Step, "newFileName"),
            NewFileNameWithoutExt = StepParamReader.ReadInputString(p.Context, p.Step, "newFileNameWithoutExt"),
            NewDir = StepParamReader.ReadInputString(p.Context, p.Step, "newDir"),
            IncludeResultPath = p.Step.OutputParams.ContainsKey("resultPath"),
            IncludeName = p.Step.OutputParams.ContainsKey("name"),
            IncludeNameNoExt = p.Step.OutputParams.ContainsKey("nameNoExt"),
            IncludeDirectory = p.Step.OutputParams.ContainsKey("directory"),
            IncludeExtension = p.Step.OutputParams.ContainsKey("extension")
        });
        return Complete(p, result, "路径处理失败。");
    }

    private static PathExtractionResult Execute(PathExtractionRequest request)
    {
        var path = request.Path;
        // Output keys are case-insensitive.
        var outputs = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        // Only pathBreak fills these four parts. The other operations produce at most resultPath.
        if (request.Operation == PathExtractionKind.PathBreak)
        {
            if (request.IncludeName) outputs["name"] = Path.GetFileName(path);
            if (request.IncludeNameNoExt) outputs["nameNoExt"] = Path.GetFileNameWithoutExtension(path);
            // GetDirectoryName gives null for an empty or root-only path; the output is then an
            // empty string instead.
            if (request.IncludeDirectory) outputs["directory"] = Path.GetDirectoryName(path) ?? string.Empty;
            if (request.IncludeExtension) outputs["extension"] = Path.GetExtension(path);
        }

        // For changeExtension, a null NewExtension strips the extension: "C:\a\b.txt" becomes
        // "C:\a\b". For pathMerge, null or empty parts are dropped, so ("C:\a", null, "b",
        // "c.txt") gives "C:\a\b\c.txt". For pathReplace, NewFileName wins over the
        // name-plus-extension pair. The new extension loses its leading dots and gets exactly one,
        // so "C:\a\b.txt" with newDir "D:\x" and newExtension "..md" gives "D:\x\b.md". pathBreak
        // falls to the default and returns the path unchanged.
        var resultPath = request.Operation switch
        {
            PathExtractionKind.ChangeExtension => Path.ChangeExtension(path, request.NewExtension),
            PathExtractionKind.PathMerge => Path.Combine(new[] { path, request.Path2, request.Path3, request.Path4 }.Where(part => !string.IsNullOrEmpty(part)).ToArray()),
            PathExtractionKind.PathReplace => Path.Combine(
                string.IsNullOrEmpty(request.NewDir) ? Path.GetDirectoryName(path) ?? string.Empty : request.NewDir,
                string.IsNullOrEmpty(request.NewFileName)
                    ? (string.IsNullOrEmpty(request.NewFileNameWithoutExt) ? Path.GetFileNameWithoutExtension(path) : request.NewFileNameWithoutExt)
                      + (string.IsNullOrEmpty(request.NewExtension) ? Path.GetExtension(path) : "." + request.NewExtension.TrimStart('.'))
                    : request.NewFileName),
            _ => path
        };
        // resultPath is written only when the step declares it, whatever the operation.
        if (request.IncludeResultPath) outputs["resultPath"] = resultPath;
        return PathExtractionResult.Ok(outputs);
    }

    /// <summary>
    /// Only forwards the step and context to the base parameters.
    /// </summary>
    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, IRuntimeContext context) : base(step, context) { }
    }
}
