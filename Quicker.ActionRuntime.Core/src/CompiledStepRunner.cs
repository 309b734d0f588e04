/*
 * Runs one step for compiled programs by using the same registry lookup as the step engine.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Core;

/// <summary>
/// 编译管线使用的步骤执行器（模块解析与 ExecutionEngine 同源）。
/// </summary>
internal static class CompiledStepRunner
{
    public static void Execute(IRuntimeContext context, ActionStep step)
    {
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(step);

        if (step.Disabled)
        {
            return;
        }

        var runtime = context.AsRuntime();
        // A stop, break or continue flag already set turns every later step into a no-op until
        // that flag is cleared.
        if (runtime.StopFlag != ActionStopFlag.None || runtime.BreakFlag || runtime.ContinueFlag)
        {
            return;
        }

        var module = runtime.ResolveModuleRegistry().Get(step.StepRunnerKey);
        if (module is null)
        {
            var unsupported = $"不支持的步骤类型：{step.StepRunnerKey}";
            runtime.Logger.Error(unsupported);
            // An unknown step key is a hard stop: it is logged, the Error flag is set, the host
            // shows the message, and abort handling follows.
            runtime.Stop(ActionStopFlag.Error, unsupported);
            runtime.HostServices.ShowError(unsupported);
            runtime.ThrowIfAbortStop();
            return;
        }

        if (runtime.IsDebugging)
        {
            runtime.Logger.Info($"执行步骤：{step.StepRunnerKey}");
        }

        var result = module.Execute(step, context);

        if (!result.IsSuccess)
        {
            var failMessage = string.IsNullOrEmpty(result.Message) ? "步骤执行失败。" : result.Message;
            runtime.Logger.Error(failMessage);
            // A failed step always stops the run: a FailReason of None is raised to Error, and an
            // empty message becomes a generic failure text.
            runtime.Stop(result.FailReason == ActionStopFlag.None ? ActionStopFlag.Error : result.FailReason, failMessage);
        }

        // The abort check runs after every executed step, so a stop raised by this step is acted
        // on before control returns to the compiled code.
        runtime.ThrowIfAbortStop();
    }
}
