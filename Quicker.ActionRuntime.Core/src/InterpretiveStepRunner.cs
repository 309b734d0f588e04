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
    internal static void RunChildSteps(RuntimeContext context, IList<ActionStep> steps)
    {
        // The context's own registry, so a runtime's extra modules (e.g. sys:runScript) run here too.
        new ExecutionEngine(context.ResolveModuleRegistry(), CompiledProgramCacheHost.Shared).RunChildSteps(context, steps);
    }
}
