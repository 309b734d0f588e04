/*
 * Maps a CLR return value to a ScriptExecutionResult. Null succeeds, an int is an exit code where
 * only 0 succeeds, and a bool succeeds only when true. Anything the normalizer turns into a
 * non-empty dictionary is imported into host variables and returned.
 */
using System;
using Quicker.ActionRuntime.Abstractions.Scripting;

namespace Quicker.ActionRuntime.Scripting.Internal;

internal static class ScriptReturnValueMapper
{
    internal static ScriptExecutionResult Map(object returnValue, IScriptHostApi hostApi)
    {
        if (returnValue == null)
        {
            return ScriptExecutionResult.Succeeded();
        }

        // Only a boxed int is an exit code. A long or double falls through to the normalizer,
        // which returns null for primitives, so 3.0 simply succeeds.
        if (returnValue is int exitCode)
        {
            return exitCode == 0
                ? ScriptExecutionResult.Succeeded()
                : ScriptExecutionResult.Failed($"Script returned exit code {exitCode}.", exitCode);
        }

        if (returnValue is bool boolValue)
        {
            return boolValue
                ? ScriptExecutionResult.Succeeded()
                : ScriptExecutionResult.Failed("Script returned false.");
        }

        var values = ScriptReturnValueNormalizer.TryNormalize(returnValue);
        if (values != null && values.Count > 0)
        {
            hostApi.ImportVariables(values);
            return ScriptExecutionResult.Succeeded(returnValues: values);
        }
        return ScriptExecutionResult.Succeeded();
    }
}
