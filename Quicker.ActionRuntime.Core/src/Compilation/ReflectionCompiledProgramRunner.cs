/*
 * Wraps a compiled object and its Execute method, found by reflection, as an
 * ICompiledProgramRunner, so callers can run generated code without knowing its type.
 */
using System.Reflection;
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Compilation;

namespace Quicker.ActionRuntime.Core.Compilation;

internal sealed class ReflectionCompiledProgramRunner : ICompiledProgramRunner
{
    private readonly object _instance;
    private readonly MethodInfo _execute;

    public ReflectionCompiledProgramRunner(object instance, MethodInfo executeMethod)
    {
        _instance = instance;
        _execute = executeMethod;
    }

    public void Execute(IRuntimeContext context)
    {
        try
        {
            // Reflection wraps exceptions from the invoked method in TargetInvocationException.
            // Rethrowing the inner one lets callers see the generated code's own exception.
            _execute.Invoke(_instance, new object[] { context });
        }
        catch (TargetInvocationException ex) when (ex.InnerException != null)
        {
            throw ex.InnerException;
        }
    }
}
