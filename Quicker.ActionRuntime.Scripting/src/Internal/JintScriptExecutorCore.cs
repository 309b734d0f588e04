/*
 * Calls a script's entry function on a Jint engine that has already run the script's definitions,
 * and turns its return value or any exception into a ScriptExecutionResult. In QuickerExec mode
 * the global exec is called with no arguments; otherwise main is called with the ctx value.
 * Callers may pass entry values looked up earlier, which skips the global lookup. The facade's
 * variables are synced back only after a call returns normally. Exceptions never escape: each kind
 * becomes a failed result with its message.
 */
using System;
using Jint;
using Jint.Native;
using Quicker.ActionRuntime.Abstractions.Scripting;

namespace Quicker.ActionRuntime.Scripting.Internal;

internal static class JintScriptExecutorCore
{
    internal static ScriptExecutionResult Invoke(
        Engine engine,
        JsValue ctxValue,
        ScriptContextFacade contextFacade,
        IScriptHostApi hostApi,
        ScriptExecutionOptions options,
        JsValue cachedMain = null,
        JsValue cachedExec = null)
    {
        try
        {
            if (options.EntryMode == ScriptEntryMode.QuickerExec)
            {
                // A null cached value falls back to reading the global, so callers without a cache
                // still work.
                var execValue = cachedExec ?? engine.GetValue("exec");
                if (execValue.IsUndefined())
                {
                    return ScriptExecutionResult.Failed("Script must define function exec().");
                }

                if (!execValue.IsCallable())
                {
                    return ScriptExecutionResult.Failed("exec must be a function.");
                }

                var execReturn = engine.Invoke(execValue, Array.Empty<object>());
                // Sync runs before the return value is mapped; if exec throws, the catch blocks
                // below skip it entirely.
                contextFacade.SyncVariablesBack();
                return MapReturnValue(execReturn, hostApi);
            }

            var mainValue = cachedMain ?? engine.GetValue("main");

            if (mainValue.IsUndefined())
            {
                // Without main the top-level code already did the work, so this counts as success
                // unless the options demand main.
                if (options.RequireMainFunction)
                {
                    return ScriptExecutionResult.Failed("Script must define function main(ctx).");
                }

                contextFacade.SyncVariablesBack();
                return ScriptExecutionResult.Succeeded();
            }

            if (!mainValue.IsCallable())
            {
                return ScriptExecutionResult.Failed("main must be a function.");
            }

            var returnValue = engine.Invoke(mainValue, ctxValue);
            contextFacade.SyncVariablesBack();
            return MapReturnValue(returnValue, hostApi);
        }
        catch (ScriptHostException ex)
        {
            return ScriptExecutionResult.Failed(ex.Message);
        }
        catch (Jint.Runtime.JavaScriptException ex)
        {
            var loc = ex.Location;
            var posText = loc.Start.Line > 0
                ? $" (line {loc.Start.Line}, column {loc.Start.Column})"
                : string.Empty;
            return ScriptExecutionResult.Failed(ex.Message + posText);
        }
        catch (Exception ex)
        {
            // This also catches failures raised while mapping the return value, such as an
            // out-of-range exit code.
            return ScriptExecutionResult.Failed(ex.Message);
        }
    }

    /// <summary>
    /// Undefined and null succeed. A number is an exit code where only 0 succeeds; Convert.ToInt32
    /// rounds half to even, so 0.4 succeeds and 2.5 becomes code 2. NaN or an out-of-range number
    /// throws OverflowException, which the caller's catch-all reports. Plain objects are converted,
    /// imported into host variables and returned. Arrays, strings and anything else succeed with
    /// nothing imported.
    /// </summary>
    private static ScriptExecutionResult MapReturnValue(JsValue returnValue, IScriptHostApi hostApi)
    {
        if (returnValue.IsUndefined() || returnValue.IsNull())
        {
            return ScriptExecutionResult.Succeeded();
        }

        if (returnValue.IsNumber())
        {
            var exitCode = Convert.ToInt32(returnValue.AsNumber());
            return exitCode == 0
                ? ScriptExecutionResult.Succeeded()
                : ScriptExecutionResult.Failed($"Script returned exit code {exitCode}.", exitCode);
        }

        if (returnValue.IsBoolean())
        {
            return returnValue.AsBoolean()
                ? ScriptExecutionResult.Succeeded()
                : ScriptExecutionResult.Failed("Script returned false.");
        }

        if (returnValue.IsObject() && !returnValue.IsArray())
        {
            var values = ScriptValueConverter.FromJsObject(returnValue.AsObject());
            hostApi.ImportVariables(values);
            return ScriptExecutionResult.Succeeded(returnValues: values);
        }
        return ScriptExecutionResult.Succeeded();
    }
}
