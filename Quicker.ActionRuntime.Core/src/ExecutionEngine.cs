/*
 * Runs an action package by interpreting its step list in order, with each step executed by the
 * module that a ModuleRegistry holds for its step runner key. When a compile cache is supplied,
 * each step list is first offered to a compiled runner, and interpretation is used only when that
 * is not possible. Execute checks the package, creates a RuntimeContext and binds RunChildSteps to
 * it as the runner, so step lists run from inside modules come back through the same loop. Step
 * failures become stop flags on the context, and BuildResult turns the final context state into
 * the returned result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Compilation;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core.Compilation;

namespace Quicker.ActionRuntime.Core;

internal sealed class ExecutionEngine
{
    private readonly ModuleRegistry _registry;
    /// <summary>
    /// When null, RunChildSteps never tries compilation and every list is interpreted.
    /// </summary>
    private readonly Quicker.ActionRuntime.Core.Compilation.CompiledProgramCache? _compileCache;

    public ExecutionEngine(ModuleRegistry registry, Quicker.ActionRuntime.Core.Compilation.CompiledProgramCache? compileCache = null)
    {
        _registry = registry;
        _compileCache = compileCache;
    }

    public RuntimeExecutionResult Execute(ActionExecutionPackage package)
    {
        ArgumentNullException.ThrowIfNull(package);
        if (package.Program == null)
        {
            throw new ArgumentException("Program is required.", nameof(package));
        }

        // A missing or blank id is replaced with a new GUID in "N" form (32 hex digits, no
        // hyphens), written back onto the package itself.
        if (string.IsNullOrWhiteSpace(package.ExecutionId))
        {
            package.ExecutionId = Guid.NewGuid().ToString("N");
        }

        // The scope is null when there is no bundle or ToContainer yields null, and using accepts
        // null. Because using-declarations are disposed in reverse order, the context below is
        // disposed before this scope is popped.
        using var runtimeScope = package.OperationsBundle?.ToContainer() is { } ops
            ? Operations.RuntimeServices.Push(ops)
            : null;

        using var context = RuntimeContext.Create(package);
        // Binding the runner and registry before any step runs lets modules run nested lists
        // through this engine with the same registry.
        context.BindRunner((child, steps) => RunChildSteps(child, steps));
        context.BindModuleRegistry(_registry);

        // This check comes after the context exists so that the result still carries the execution
        // id and the logged warning. The result reports failure with a StopFlag of None.
        if (package.Program.Steps == null || package.Program.Steps.Count == 0)
        {
            context.Logger.Warning("Action has no steps.");
            return BuildResult(context, false, "动作没有可执行的步骤。");
        }

        // ActionStopException only unwinds the stack, and the context's StopFlag decides the
        // outcome. Any other exception ends the run as ManualStop and is not written to the
        // context.
        try
        {
            RunChildSteps(context, package.Program.Steps);
        }
        catch (ActionStopException)
        {
            // Expected control-flow exception.
        }
        catch (Exception ex)
        {
            context.Logger.Error(ex.Message);
            return BuildResult(context, false, ex.Message, ActionStopFlag.ManualStop);
        }

        // For example, a step that failed with FailReason None has already been mapped to
        // ManualStop by ApplyStepResult, so this returns failure with the context's StopReason.
        var isSuccess = context.StopFlag == ActionStopFlag.None;
        return BuildResult(context, isSuccess, isSuccess ? null : context.StopReason, context.StopFlag);
    }

/// <summary>
/// When the compiled runner handles the whole list, the loop below is skipped. A disabled step is
/// skipped before the flags are checked. Stop, break and continue flags end only this list and are
/// left set, so the caller can see them and clear them.
/// </summary>
internal void RunChildSteps(RuntimeContext context, IList<ActionStep> steps)
    {
        if (TryRunCompiledSteps(context, steps))
        {
            return;
        }

        foreach (var step in steps)
        {
            if (step.Disabled)
            {
                continue;
            }

            if (context.StopFlag != ActionStopFlag.None)
            {
                break;
            }

            if (context.BreakFlag || context.ContinueFlag)
            {
                break;
            }

            // Lookup is case-insensitive. An unknown key stops the whole action, is shown to the
            // host, and ends the list.
            var module = _registry.Get(step.StepRunnerKey);
            if (module == null)
            {
                var error = "不支持的步骤类型：" + step.StepRunnerKey;
                context.Logger.Error(error);
                context.Stop(ActionStopFlag.ManualStop, error);
                context.HostServices.ShowError(error);
                break;
            }

            if (context.IsDebugging)
            {
                context.Logger.Info("执行步骤：" + step.StepRunnerKey);
            }

            // StepEnd receives the raw module result before ApplyStepResult turns a failure into a
            // stop.
            context.ExecutionOptions.StepBegin?.Invoke(step);
            var result = module.Execute(step, context);
            context.ExecutionOptions.StepEnd?.Invoke(step, result);

            ApplyStepResult(result, context);

            // The delay also follows a step that just stopped the action. The stop is seen on the
            // next iteration. Sleep blocks the calling thread.
            if (step.DelayMs > 0)
            {
                System.Threading.Thread.Sleep(step.DelayMs);
            }
        }
    }

    /// <summary>
    /// Returns true once a compiled runner has run, even if it failed, so the interpreter never
    /// runs the same steps again. It returns false when the list is empty, there is no cache, or
    /// compiling fails or throws.
    /// </summary>
    private bool TryRunCompiledSteps(RuntimeContext context, IList<ActionStep> steps)
    {
        if (_compileCache == null || steps == null || steps.Count == 0)
        {
            return false;
        }

        ProgramCompilationResult compilation;
        try
        {
            compilation = _compileCache.GetOrCompile(steps, context.CurrentProgram.Variables);
        }
        catch (Exception ex)
        {
            // Anything that breaks compiling or loading leaves the list to the interpreter.
            context.Logger.Warning(ex.Message);
            return false;
        }

        if (!compilation.IsSuccess || compilation.Runner == null)
        {
            return false;
        }

        try
        {
            compilation.Runner.Execute(context);
        }
        catch (ActionStopException)
        {
            // Expected control-flow exception.
        }
        catch (Exception ex)
        {
            // A runtime error from compiled code is recorded on the context as ManualStop, the
            // same way an interpreted failure is.
            context.Logger.Error(ex.Message);
            context.Stop(ActionStopFlag.ManualStop, ex.Message);
        }

        return true;
    }

    /// <summary>
    /// The default message and the ManualStop fallback guarantee that every failed result leaves a
    /// non-None StopFlag, which RunChildSteps checks before the next step.
    /// </summary>
    private static void ApplyStepResult(StepResult result, RuntimeContext context)
    {
        if (result.IsSuccess)
        {
            return;
        }

        var error = string.IsNullOrEmpty(result.Message) ? "步骤执行失败。" : result.Message;
        context.Logger.Error(error);
        var stopFlag = result.FailReason == ActionStopFlag.None ? ActionStopFlag.ManualStop : result.FailReason;
        context.Stop(stopFlag, error);
    }

    /// <summary>
    /// The variables are copied into a new case-insensitive dictionary and the logs into a new
    /// list, so later changes to the context do not alter the result. The mode is always
    /// AstInterpretive here, even when compiled runners handled step lists inside this run.
    /// </summary>
    private static RuntimeExecutionResult BuildResult(
        RuntimeContext context,
        bool isSuccess,
        string? errorMessage = null,
        ActionStopFlag stopFlag = ActionStopFlag.None)
    {
        return new RuntimeExecutionResult
        {
            ExecutionId = context.ExecutionId,
            IsSuccess = isSuccess,
            StopFlag = stopFlag,
            ErrorMessage = errorMessage,
            ReturnResult = context.ReturnResult,
            OutputVars = new Dictionary<string, object?>(context.GetVariables(), StringComparer.OrdinalIgnoreCase),
            Logs = context.InternalLogger.Entries.ToList(),
            ExecutionMode = RuntimeExecutionMode.AstInterpretive
        };
    }
}
