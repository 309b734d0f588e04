using Quicker.ActionRuntime.Abstractions.Compilation;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core.Codegen;

namespace Quicker.ActionRuntime.Core.Compilation;

/// <summary>
/// Mirrors the execution part of the main project's ActionProgramCompiler.
/// </summary>
public static class ActionProgramCompiler
{
    public static ProgramCompilationResult? TryCompile(
        ProgramCompileRequest request,
        StepCodeEmitterRegistry? registry = null)
    {
        ArgumentNullException.ThrowIfNull(request);
        registry ??= StepCodeEmitterRegistry.CreateDefault();

        var draft = ProgramCodeGenerator.Generate(request, registry);
        var compiled = RoslynProgramCompiler.Compile(draft.SourceCode, draft.TypeName);
        if (!compiled.IsSuccess)
        {
            return compiled;
        }

        var result = new ProgramCompilationResult
        {
            IsSuccess = true,
            Runner = compiled.Runner,
            SourceCode = draft.SourceCode,
            AssemblyBytes = compiled.AssemblyBytes,
            CompiledTypeName = draft.TypeName,
            UnsupportedStepKeys = draft.FallbackStepKeys,
            Diagnostics = draft.FallbackStepKeys.Count > 0
                ? ["Interpretive fallback steps: " + string.Join(", ", draft.FallbackStepKeys)]
                : []
        };
        return result;
    }
}
