using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Core.Compilation;

/// <summary>
/// Execution helpers for generated group/if code.
/// Keeps the Quicker-compatible <c>ignoreErr</c> + stop-reset behavior in one place.
/// </summary>
public static class CompiledGroupSupport
{
    public static bool ShouldPropagateStop(IRuntimeContext context)
    {
        return context.BreakFlag || context.ContinueFlag || context.IsShouldStopAction();
    }

    public static bool Run(IRuntimeContext context, Action body, bool skipErr = false, bool useMultiThread = false, string? isSuccessVar = null, string? errorMessageVar = null)
    {
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(body);

        if (useMultiThread)
        {
            context.Logger.Warning("多线程模式在 ActionRuntime 中尚未支持，将按单线程执行。");
        }

        try
        {
            body();
        }
        catch (Exception ex) when (skipErr && ex is not ActionStopException)
        {
            // A failing step in compiled code throws; as in the interpreter, it stops with Error,
            // which skipErr then resets.
            context.Stop(ActionStopFlag.Error, ex.Message);
        }
        finally
        {
            Finalize(context, skipErr, isSuccessVar, errorMessageVar);
        }

        return ShouldPropagateStop(context);
    }

    /// <summary>Stop reason of the context, for generated code (which cannot reach internal members).</summary>
    public static string? StopReason(IRuntimeContext context) => context.AsRuntime().StopReason;

    public static void Finalize(
        IRuntimeContext context,
        bool skipErr = false,
        string? isSuccessVar = null,
        string? errorMessageVar = null)
    {
        ArgumentNullException.ThrowIfNull(context);

        if (!string.IsNullOrWhiteSpace(isSuccessVar))
        {
            context.SetVar(isSuccessVar, context.StopFlag == ActionStopFlag.None);
        }

        var skipReset = !skipErr || context.StopFlag == ActionStopFlag.None || context.StopFlag is not (ActionStopFlag.Error or ActionStopFlag.Exception or ActionStopFlag.RuntimeError);
        if (skipReset)
        {
            return;
        }

        if (!string.IsNullOrWhiteSpace(errorMessageVar))
        {
            context.SetVar(errorMessageVar, context.AsRuntime().StopReason);
        }

        context.Logger.Warning($"忽略停止({context.StopFlag})");
        context.AsRuntime().ResetStop();
    }
}
