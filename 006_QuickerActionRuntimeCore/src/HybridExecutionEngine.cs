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
            var fail = _interpretive.Execute(package);
            return WithMode(fail, RuntimeExecutionMode.AstInterpretive);
        }

        var compilation = _cache.GetOrCompile(steps, package.Program?.Variables);
        if (compilation.IsSuccess && compilation.Runner != null)
        {
            var compiledResult = _compiled.Execute(package, compilation.Runner, _registry);
            return WithMode(compiledResult, RuntimeExecutionMode.DynamicCompiled);
        }

        var interpreted = _interpretive.Execute(package);
        return WithMode(interpreted, RuntimeExecutionMode.AstInterpretive);
    }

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
