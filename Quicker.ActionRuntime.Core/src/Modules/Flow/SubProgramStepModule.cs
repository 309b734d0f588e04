/*
 * Calls the sub-program named by the "subProgram" input through CompiledSubProgramSupport, which
 * seeds its "var:" inputs, runs it in a child scope, copies its outputs back and stops this
 * context when the call fails.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core.Compilation;

namespace Quicker.ActionRuntime.Core.Modules.Flow;

/// <summary>
/// 运行子程序：通过 CompiledSubProgramSupport 执行并回写输出。
/// </summary>
public sealed class SubProgramStepModule : IStepModule
{
    public const string StepKey = "sys:subprogram";

    public string StepRunnerKey => StepKey;

    public StepResult Execute(ActionStep step, IRuntimeContext context)
    {
        // A failed call has already stopped the context with its own flag and message.
        CompiledSubProgramSupport.Execute(context, step);
        return StepResult.Success;
    }
}
