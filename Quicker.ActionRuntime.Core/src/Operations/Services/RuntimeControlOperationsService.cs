/*
 * Runs a delay request through RuntimeOperations.Delay, wrapped in
 * RuntimeServices.ExecuteWithoutResolve.
 */
namespace Quicker.ActionRuntime.Core.Operations.Services;

public sealed class RuntimeControlOperationsService :
    Quicker.ActionRuntime.Abstractions.Operations.Core.IRuntimeControlOperations
{
    public void Delay(
        Quicker.ActionRuntime.Abstractions.Operations.Core.RuntimeDelayRequest request)
    {
        RuntimeServices.ExecuteWithoutResolve(() => RuntimeOperations.Delay(request));
    }
}
