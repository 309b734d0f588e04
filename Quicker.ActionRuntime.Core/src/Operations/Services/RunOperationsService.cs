/*
 * Runs a RunRequest through RunOperations.Execute, passed as a deferred delegate to
 * RuntimeServices.ExecuteWithoutResolve instead of being called directly.
 */
namespace Quicker.ActionRuntime.Core.Operations.Services;

public sealed class RunOperationsService :
    Quicker.ActionRuntime.Abstractions.Operations.Core.IRunOperations
{
    public Quicker.ActionRuntime.Abstractions.Operations.Core.RunResult Execute(
        Quicker.ActionRuntime.Abstractions.Operations.Core.RunRequest request)
    {
        return RuntimeServices.ExecuteWithoutResolve(
            () => RunOperations.Execute(request));
    }
}
