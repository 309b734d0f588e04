/*
 * Runs one AI invocation request and returns its result.
 */
namespace Quicker.ActionRuntime.Abstractions.Operations.Network;

public interface IAiOperations
{
    AiInvokeResult Execute(AiInvokeRequest request);
}
