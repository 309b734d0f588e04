/*
 * Looks up operation services by type through RuntimeServices, either requiring them or trying
 * them.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Core.Operations;

namespace Quicker.ActionRuntime.Core;

internal sealed class RuntimeOperationsAccessor : IOperationsAccessor
{
    /// <summary>
    /// Throws InvalidOperationException naming the type when nothing is registered, so a missing
    /// service fails loudly.
    /// </summary>
    public T GetRequired<T>() where T : class
    {
        if (RuntimeServices.TryResolve<T>(out var service))
        {
            return service;
        }

        throw new InvalidOperationException("Operation service " + typeof(T).Name + " is not registered.");
    }

    /// <summary>
    /// Does not throw. It returns false when nothing is registered.
    /// </summary>
    public bool TryGet<T>(out T service) where T : class
    {
        return RuntimeServices.TryResolve(out service);
    }
}
