/*
 * Exposes the static ListVariableOperations helpers through the IListOperations interface; both
 * members forward their argument unchanged and return the helper's result, and the class holds no
 * state.
 */
namespace Quicker.ActionRuntime.Core.Operations.Services;

public sealed class ListOperationsService :
    Quicker.ActionRuntime.Abstractions.Operations.Core.IListOperations
{
    public Quicker.ActionRuntime.Abstractions.Operations.Core.ListOperationKind ParseOperation(string operationKey)
    {
        return ListVariableOperations.ParseOperation(operationKey);
    }

    public Quicker.ActionRuntime.Abstractions.Operations.Core.ListOperationResult Execute(
        Quicker.ActionRuntime.Abstractions.Operations.Core.ListOperationRequest request)
    {
        return ListVariableOperations.Execute(request);
    }
}
