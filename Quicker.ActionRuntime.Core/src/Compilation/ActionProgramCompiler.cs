/*
 * Turns a program compile request into a runnable result in two stages. First a code generator
 * builds C# source and a type name from the request, using the step emitter registry. Then a
 * Roslyn-based compiler builds that source into an assembly and a runner. A failure at either
 * stage comes back as an unsuccessful result with diagnostics rather than as an exception. A
 * successful result also lists the steps the generator left to interpretive fallback.
 */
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
        // When the caller supplies no registry, a default one is built on every call.
        registry ??= StepCodeEmitterRegistry.CreateDefault();

        ProgramCodegenDraft draft;
        try
        {
            draft = ProgramCodeGenerator.Generate(request, registry);
        }
        catch (Exception ex)
        {
            // A step the generator cannot handle makes the program non-compilable; callers interpret it.
            return new ProgramCompilationResult { IsSuccess = false, Diagnostics = ["Code generation failed: " + ex.Message] };
        }

        var compiled = RoslynProgramCompiler.Compile(draft.SourceCode, draft.TypeName);
        if (!compiled.IsSuccess)
        {
            // Unlike the result for a code generation failure, this one carries the generated
            // source alongside the compiler diagnostics.
            return new ProgramCompilationResult { IsSuccess = false, SourceCode = draft.SourceCode, Diagnostics = compiled.Diagnostics };
        }

        // A successful result still reports fallback steps. Their keys go into
        // UnsupportedStepKeys, and Diagnostics gets one line such as "Interpretive fallback steps:
        // a, b". With no fallback steps, Diagnostics is empty.
        return new ProgramCompilationResult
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
    }
}
