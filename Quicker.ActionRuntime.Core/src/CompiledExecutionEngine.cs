/*
 * Runs a compiled program runner against a runtime context and turns the outcome into a result
 * marked as compiled. It makes sure an execution id exists and pushes the package's operations
 * container, if any, into RuntimeServices. It then creates the context, binds the registry, runs
 * the runner and maps stop flags or exceptions to success or failure. The operations scope is
 * released only after the context has been disposed.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Compilation;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core.Operations;

namespace Quicker.ActionRuntime.Core;

internal sealed class CompiledExecutionEngine
{
    public RuntimeExecutionResult Execute(
        ActionExecutionPackage package,
        ICompiledProgramRunner runner,
        ModuleRegistry registry)
    {
        ArgumentNullException.ThrowIfNull(package);
        ArgumentNullException.ThrowIfNull(runner);
        ArgumentNullException.ThrowIfNull(registry);

        if (package.Program is null)
        {
            throw new ArgumentException("Program is required.", nameof(package));
        }

        // The generated id is written back onto the package, so the caller sees the same id that
        // the result reports.
        if (string.IsNullOrWhiteSpace(package.ExecutionId))
        {
            package.ExecutionId = Guid.NewGuid().ToString("N");
        }

        IDisposable? operationsScope = null;
        var operationsContainer = package.OperationsBundle?.ToContainer();
        if (operationsContainer is not null)
        {
            operationsScope = RuntimeServices.Push(operationsContainer);
        }

        try
        {
            // The context is declared inside the outer try, so it is disposed before the finally
            // block pops the operations scope.
            using var context = RuntimeContext.Create(package);
            context.BindModuleRegistry(registry);
            // Child lists run by modules (and interpreted sub-programs) go through the cached engine.
            context.BindRunner(new ExecutionEngine(registry, Compilation.CompiledProgramCacheHost.Shared).RunChildSteps);

            try
            {
                runner.Execute(context);
            }
            catch (ActionStopException)
            {
            }
            catch (Exception ex)
            {
                context.Logger.Error(ex.Message);
                // Any other exception ends the run as failed with the Error flag, and the
                // variables and logs gathered so far are still returned.
                return BuildResult(context, isSuccess: false, errorMessage: ex.Message, stopFlag: ActionStopFlag.Error);
            }

            var success = context.StopFlag == ActionStopFlag.None;
            return BuildResult(context,
                isSuccess: success,
                errorMessage: success ? null : context.StopReason,
                stopFlag: context.StopFlag);
        }
        finally
        {
            operationsScope?.Dispose();
        }
    }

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
            ExecutionMode = RuntimeExecutionMode.Compiled
        };
    }
}
