/*
 * C# script contract: the engine runs script text against a host context that gets and sets named
 * variables; options are optional.
 */
namespace Quicker.ActionRuntime.Abstractions.Scripting;

public interface ICsScriptEngine
{
    CsScriptExecutionResult Execute(string script, ICsScriptHostContext hostContext, CsScriptExecutionOptions? options = null);
}

public interface ICsScriptHostContext
{
    object? GetVarValue(string varName);
    void SetVarValue(string varName, object? value);
}
