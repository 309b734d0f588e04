using System;
using System.Collections.Generic;
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core.Compilation;

namespace Quicker.ActionRuntime.Core;

/// <summary>
/// Compatibility wrapper for controls use `ExecutionEngine.RunChildSteps` internally.
/// </summary>
internal static class InterpretiveStepRunner
{
    private static readonly Lazy<ExecutionEngine> Engine = new(
        () => new ExecutionEngine(DefaultModuleRegistry.Create(), CompiledProgramCacheHost.Shared));

    internal static void RunChildSteps(RuntimeContext context, IList<ActionStep> steps)
    {
        Engine.Value.RunChildSteps(context, steps);
    }
}
