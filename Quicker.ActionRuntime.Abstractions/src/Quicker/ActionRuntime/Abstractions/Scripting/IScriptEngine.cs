/*
 * Runs a script against an IScriptHostApi, with optional execution options.
 */
namespace Quicker.ActionRuntime.Abstractions.Scripting;

public interface IScriptEngine
{
    ScriptExecutionResult Execute(string script, IScriptHostApi hostApi, ScriptExecutionOptions? options = null);
}
