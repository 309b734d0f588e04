/*
 * Emits the JSON-extract step by returning JsonExtractOutputCatalog's statements unchanged, after
 * rejecting a null step.
 */
using Quicker.ActionRuntime.Abstractions.Compilation;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Abstractions.Operations.Text;

namespace Quicker.ActionRuntime.Core.Codegen;

public sealed class JsonExtractStepCodeEmitter : IStepCodeEmitter
{
    public string StepRunnerKey => "sys:jsonExtract";

    public IReadOnlyList<string> EmitStatements(ActionStep step)
    {
        ArgumentNullException.ThrowIfNull(step);
        return JsonExtractOutputCatalog.EmitCodegenStatements(step);
    }
}
