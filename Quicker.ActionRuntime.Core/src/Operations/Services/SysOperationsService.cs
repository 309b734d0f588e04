/*
 * Exposes SysOperations GUID creation and random number generation through ISysOperations, with
 * each call wrapped in RuntimeServices.ExecuteWithoutResolve as a deferred delegate.
 */
namespace Quicker.ActionRuntime.Core.Operations.Services;

public sealed class SysOperationsService :
    Quicker.ActionRuntime.Abstractions.Operations.Core.ISysOperations
{
    public string NewGuid(
        Quicker.ActionRuntime.Abstractions.Operations.Core.NewGuidRequest request)
    {
        return RuntimeServices.ExecuteWithoutResolve(
            () => SysOperations.NewGuid(request));
    }

    public object Random(
        Quicker.ActionRuntime.Abstractions.Operations.Core.RandomNumberRequest request)
    {
        return RuntimeServices.ExecuteWithoutResolve(
            () => SysOperations.Random(request));
    }
}
