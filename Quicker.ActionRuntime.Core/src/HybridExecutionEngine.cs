/*
 * Chooses between the compiled engine and the interpretive ExecutionEngine for each package. The
 * program's steps are compiled through the shared cache. Only a fully compiled program, with no
 * unsupported step keys, runs on the compiled engine. An empty program, a failed compilation or a
 * compile exception falls back to the interpreter. WithMode then stamps the result with the path
 * that was actually taken.
 */
using System;
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Compilation;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core.Compilation;

namespace Quicker.ActionRuntime.Core;

internal sealed class HybridExecutionEngine
{
    private readonly ExecutionEngine _interpretive;
    private readonly CompiledProgramCache _cache;
    private readonly ModuleRegistry _registry;
    private readonly CompiledExecutionEngine _compiled = new();

    public HybridExecutionEngine(ExecutionEngine interpretive, CompiledProgramCache cache, ModuleRegistry registry)
    {
        _interpretive = interpretive;
        _cache = cache;
        _registry = registry;
    }

    public RuntimeExecutionResult Execute(ActionExecutionPackage package)
    {
        ArgumentNullException.ThrowIfNull(package);
        var steps = package.Program?.Steps;
        if (steps == null || steps.Count == 0)
        {
            // When Program is null, this call throws ArgumentException. An empty step list returns
            // the interpreter's failed "no steps" result.
            var fail = _interpretive.Execute(package);
            return WithMode(fail, RuntimeExecutionMode.AstInterpretive);
        }

        ProgramCompilationResult compilation;
        try
        {
            // Program is known to be non-null at this point, because a null Program would have
            // made steps null above.
            compilation = _cache.GetOrCompile(steps, package.Program?.Variables);
        }
        catch (Exception)
        {
            // Anything that breaks compiling or loading leaves the program to the interpreter.
            compilation = new ProgramCompilationResult { IsSuccess = false };
        }

        // Only a program compiled as a whole (no step left to the interpreter) takes the compiled path.
        if (compilation.IsSuccess && compilation.Runner != null && compilation.UnsupportedStepKeys.Count == 0)
        {
            // The registry is passed in so the compiled engine can reach the modules for its run.
            var compiledResult = _compiled.Execute(package, compilation.Runner, _registry);
            return WithMode(compiledResult, RuntimeExecutionMode.DynamicCompiled);
        }

        var interpreted = _interpretive.Execute(package);
        return WithMode(interpreted, RuntimeExecutionMode.AstInterpretive);
    }

    /// <summary>
    /// Copies every field into a new result, changing only ExecutionMode. OutputVars and Logs are
    /// the same instances as in the source result and are not copied.
    /// </summary>
    private static RuntimeExecutionResult WithMode(RuntimeExecutionResult result, RuntimeExecutionMode mode)
    {
        return new RuntimeExecutionResult
        {
            ExecutionId = result.ExecutionId,
            IsSuccess = result.IsSuccess,
            StopFlag = result.StopFlag,
            ErrorMessage = result.ErrorMessage,
            ReturnResult = result.ReturnResult,
            OutputVars = result.OutputVars,
            Logs = result.Logs,
            ExecutionMode = mode
        };
    }
}
