/*
 * Small contracts around a run: the logger a step writes to, the accessor for typed operation
 * services, an opaque host state a host attaches to a package, and the typed variable container
 * of a compiled program, which loads from and saves to a context.
 */
namespace Quicker.ActionRuntime.Abstractions;

/// <summary>
/// Log sink of a run; entries reach <see cref="RuntimeExecutionOptions.LogReceived"/> and the result's logs.
/// </summary>
public interface IRuntimeLogger
{
    void Info(string message);
    void Warning(string message);
    void Error(string message);
}

/// <summary>
/// Resolves operation services by their interface type.
/// </summary>
public interface IOperationsAccessor
{
    /// <summary>Returns the service or throws when none is registered.</summary>
    T GetRequired<T>() where T : class;

    bool TryGet<T>(out T service) where T : class;
}

/// <summary>
/// Host-owned state carried by an <see cref="ActionExecutionPackage"/>; the runtime only passes it on.
/// </summary>
public interface IRuntimeExecutionHostState
{
}

/// <summary>
/// Typed variable fields of a compiled program, bound to a runtime context.
/// </summary>
public interface ICompiledProgramVars
{
    /// <summary>Reads every bound variable from the context.</summary>
    void LoadFrom(IRuntimeContext ctx);

    /// <summary>Writes every bound variable to the context.</summary>
    void SaveTo(IRuntimeContext ctx);
}
