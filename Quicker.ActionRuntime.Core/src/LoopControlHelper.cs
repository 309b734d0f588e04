/*
 * Decides after each loop iteration whether the loop ends. A pending continue is cleared so the
 * next iteration runs, a break is cleared and ends the loop, and otherwise the loop ends only when
 * the action is stopping.
 */
using Quicker.ActionRuntime.Abstractions;

namespace Quicker.ActionRuntime.Core;

/// <summary>
/// Keeps loop exit behavior aligned with C# interpretive execution.
/// </summary>
internal static class LoopControlHelper
{
    internal static bool ShouldExitLoop(IRuntimeContext context)
    {
        if (context.ContinueFlag)
        {
            context.ClearContinueFlag();
        }

        if (context.IsShouldBreak())
        {
            context.Logger.Info("检测到Break标记，停止循环");
            context.ClearBreakFlag();
            return true;
        }

        return context.IsShouldStopAction();
    }
}
