/*
 * Holds the service container for the current asynchronous flow. The operation classes ask it
 * first and fall back to their own code when it has no matching service.
 */
using Quicker.ActionRuntime.Abstractions.Operations;

namespace Quicker.ActionRuntime.Core.Operations;

public static class RuntimeServices
{
    /// <summary>
    /// AsyncLocal gives each logical call flow, awaited continuations included, the container
    /// pushed within it.
    /// </summary>
    private static readonly AsyncLocal<RuntimeServiceContainer?> Scope = new();

    public static RuntimeServiceContainer? Current => Scope.Value;

    /// <summary>
    /// Disposing the result restores the container that was active before this push, so nested
    /// scopes must be disposed innermost first.
    /// </summary>
    public static IDisposable Push(RuntimeServiceContainer container)
    {
        ArgumentNullException.ThrowIfNull(container);
        var previous = Scope.Value;
        Scope.Value = container;
        return new ScopePop(previous);
    }

    public static bool TryResolve<T>(out T? service) where T : class
    {
        // Returns false, with the service set to null, when no scope is active or the scope lacks
        // that service.
        if (Scope.Value?.TryGet(out service) == true)
            return true;

        service = null;
        return false;
    }

    /// <summary>临时清除当前服务作用域后执行 action，使其中的操作不经由已注入的服务。</summary>
    public static T ExecuteWithoutResolve<T>(Func<T> action)
    {
        ArgumentNullException.ThrowIfNull(action);
        var prev = Scope.Value;
        Scope.Value = null;
        try
        {
            return action();
        }
        finally
        {
            Scope.Value = prev;
        }
    }

    public static void ExecuteWithoutResolve(Action action)
    {
        ArgumentNullException.ThrowIfNull(action);
        ExecuteWithoutResolve<object?>(() =>
        {
            action();
            return null;
        });
    }

    private sealed class ScopePop(RuntimeServiceContainer? previous) : IDisposable
    {
        public void Dispose() => Scope.Value = previous;
    }
}
