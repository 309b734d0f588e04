/*
 * Turns file-operation steps into generated C# statements and, at run time, copies a
 * FileOperationResult into the outputs the step has connected. The emitter hands all statement
 * building to FileOperationOutputCatalog. FileOperationOutputRuntime writes values through
 * StepParamReader and skips any output key the step does not contain.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Compilation;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Abstractions.Operations.File;

namespace Quicker.ActionRuntime.Core.Codegen;

internal static class FileOperationOutputRuntime
{
    public static void WriteConnectedOutputs(IRuntimeContext context, ActionStep step, FileOperationResult result)
    {
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(step);
        ArgumentNullException.ThrowIfNull(result);

        if (step.OutputParams.ContainsKey("isSuccess"))
        {
            StepParamReader.WriteOutput(context, step, "isSuccess", result.IsSuccess);
        }

        // A connected files output is left unwritten by this method when the operation produced no
        // enumerated paths.
        if (step.OutputParams.ContainsKey("files") && result.EnumeratedPaths is not null)
        {
            StepParamReader.WriteOutput(context, step, "files", result.EnumeratedPaths);
        }
    }
}

public sealed class FileOperationStepCodeEmitter : IStepCodeEmitter
{
    public string StepRunnerKey => "sys:fileOperation";

    public IReadOnlyList<string> EmitStatements(ActionStep step)
    {
        ArgumentNullException.ThrowIfNull(step);
        return FileOperationOutputCatalog.EmitCodegenStatements(step);
    }
}
