/*
 * Emits C# statements for file steps: reading text, writing text, checking a path and creating a
 * temporary file path. Read and write pass the path through RuntimePaths.ExpandPath before calling
 * ctx.File, and set an isSuccess output to true after that call when the output is connected. The
 * read and temp-path emitters return nothing when their main output is unconnected, while the
 * write is emitted regardless of outputs.
 */
using Quicker.ActionRuntime.Abstractions.Compilation;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Core.Codegen;

public sealed class ReadFileStepCodeEmitter : IStepCodeEmitter
{
    public string StepRunnerKey => "sys:readFile";

    public IReadOnlyList<string> EmitStatements(ActionStep step)
    {
        var output = StepCodegenHelper.EmitOutputVarKey(step, "txt");
        if (string.IsNullOrEmpty(output))
        {
            return Array.Empty<string>();
        }

        var path = StepCodegenHelper.EmitInputExpression(step, "path");
        // Encoding has no fallback, so a missing encoding reaches ReadText as whatever
        // Convert.ToString returns.
        var encoding = StepCodegenHelper.EmitInputExpression(step, "encoding");
        var statements = new List<string>
        {
            StepCodegenHelper.EmitVarSetStatement(
                output,
                $"ctx.File.ReadText(Quicker.ActionRuntime.Core.RuntimePaths.ExpandPath(Convert.ToString({path}) ?? \"\"), Convert.ToString({encoding}))"),
        };

        // The success assignment follows the read in statement order, so it runs only if ReadText
        // returns without throwing. This emitter emits no assignment of false.
        var successKey = StepCodegenHelper.EmitOutputVarKey(step, "isSuccess");
        if (!string.IsNullOrEmpty(successKey))
        {
            statements.Add(StepCodegenHelper.EmitVarSetStatement(successKey, "true"));
        }

        return statements;
    }
}

public sealed class WriteTextFileStepCodeEmitter : IStepCodeEmitter
{
    public string StepRunnerKey => "sys:WriteTextFile";

    public IReadOnlyList<string> EmitStatements(ActionStep step)
    {
        // Unlike the read emitter, there is no early return here: the write is emitted even when
        // no output is connected, because the write itself is the step's effect.
        var filePath = StepCodegenHelper.EmitInputExpression(step, "filePath");
        var content = StepCodegenHelper.EmitInputExpression(step, "content");
        var statements = new List<string>
        {
            $"ctx.File.WriteText(Quicker.ActionRuntime.Core.RuntimePaths.ExpandPath(Convert.ToString({filePath}) ?? \"\"), Convert.ToString({content}) ?? \"\", new Quicker.ActionRuntime.Abstractions.Operations.File.WriteTextFileOptions {{ NewLineChars = Convert.ToString({StepCodegenHelper.EmitInputExpression(step, "newLineChars")}), AddNewLine = {StepCodegenHelper.EmitInputBoolean(step, "addNewLine", false)}, Encoding = Convert.ToString({StepCodegenHelper.EmitInputExpression(step, "encoding")}), AddUtf8Bom = {StepCodegenHelper.EmitInputBoolean(step, "addUtf8Bom", false)}, AppendMode = {StepCodegenHelper.EmitInputBoolean(step, "appendMode", false)} }});",
        };

        var successKey = StepCodegenHelper.EmitOutputVarKey(step, "isSuccess");
        if (!string.IsNullOrEmpty(successKey))
        {
            statements.Add(StepCodegenHelper.EmitVarSetStatement(successKey, "true"));
        }

        return statements;
    }
}

public sealed class CheckPathExistsStepCodeEmitter : IStepCodeEmitter
{
    public string StepRunnerKey => "sys:checkPathExists";

    public IReadOnlyList<string> EmitStatements(ActionStep step)
    {
        ArgumentNullException.ThrowIfNull(step);
        return Quicker.ActionRuntime.Abstractions.Operations.File.CheckPathOutputCatalog.EmitCodegenStatements(step);
    }
}

public sealed class GenerateTempFileStepCodeEmitter : IStepCodeEmitter
{
    public string StepRunnerKey => "sys:GenTempFilePath";

    public IReadOnlyList<string> EmitStatements(ActionStep step)
    {
        var output = StepCodegenHelper.EmitOutputVarKey(step, "filePath");
        if (string.IsNullOrEmpty(output))
        {
            return Array.Empty<string>();
        }

        var ext = StepCodegenHelper.EmitInputExpression(step, "ext");
        // No temp path is requested unless filePath is connected. The ext input gets no ??
        // fallback, so CreateTempPath may receive null.
        return new[] { StepCodegenHelper.EmitVarSetStatement(output, "ctx.File.CreateTempPath(Convert.ToString(" + ext + "))") };
    }
}
