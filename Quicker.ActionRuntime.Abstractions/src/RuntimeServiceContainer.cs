/*
 * Maps a type to one registered instance: Register replaces any earlier entry for the same type,
 * TryGet reports absence with false, and GetRequired turns absence into an exception.
 */
using System;
using System.Collections.Generic;

namespace Quicker.ActionRuntime.Abstractions.Operations;

/// <summary>
/// Abstractions-local strongly-typed service container. It intentionally mirrors
/// the small <c>RegisterSingleton</c>/<c>GetRequiredService</c> surface used by
/// <c>quicker-win-02.5</c>'s runtime <c>DependencyRegistry</c> without adding
/// a MEF dependency here.
/// </summary>
public sealed class RuntimeServiceContainer
{
    private readonly Dictionary<Type, object> _services = new();

    /// <summary>Registers or replaces a service by its public interface type.</summary>
    public RuntimeServiceContainer Register<T>(T instance) where T : class
    {
        ArgumentNullException.ThrowIfNull(instance);
        // Keyed by the type argument, not the instance's runtime type, so after
        // Register<IFoo>(impl) only TryGet<IFoo> finds it.
        _services[typeof(T)] = instance;
        return this;
    }

    public bool TryGet<T>(out T service) where T : class
    {
        if (_services.TryGetValue(typeof(T), out var raw) && raw is T typed)
        {
            service = typed;
            return true;
        }

        service = null!;
        return false;
    }

    public T GetRequired<T>() where T : class
    {
        if (TryGet<T>(out var service))
        {
            return service;
        }

        // Thrown for any unregistered type, naming it without its namespace.
        throw new InvalidOperationException($"Operation service {typeof(T).Name} is not registered.");
    }
}
