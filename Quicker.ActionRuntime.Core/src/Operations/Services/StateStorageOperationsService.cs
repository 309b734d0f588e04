/*
 * Exposes StateStorageOperations through IStateStorageOperations. The backend given at
 * construction is passed to every call; null means the process-wide default backend. Each call is
 * wrapped in RuntimeServices.ExecuteWithoutResolve, so a registered IStateStorageOperations does
 * not take the request back.
 */
namespace Quicker.ActionRuntime.Core.Operations.Services;

public sealed class StateStorageOperationsService :
    Quicker.ActionRuntime.Abstractions.Operations.Core.IStateStorageOperations
{
    private readonly Quicker.ActionRuntime.Abstractions.Operations.Core.IStateStorageBackend? _backend;

    public StateStorageOperationsService(
        Quicker.ActionRuntime.Abstractions.Operations.Core.IStateStorageBackend? backend)
    {
        _backend = backend;
    }

    public Quicker.ActionRuntime.Abstractions.Operations.Core.StateStorageResult Execute(
        Quicker.ActionRuntime.Abstractions.Operations.Core.StateStorageRequest request)
    {
        return RuntimeServices.ExecuteWithoutResolve(
            () => StateStorageOperations.Execute(request, _backend));
    }
}
