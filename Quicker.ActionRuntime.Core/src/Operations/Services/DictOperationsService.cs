/*
 * Exposes the static DictVariableOperations helpers through the IDictOperations interface; both
 * members forward their argument unchanged and return the helper's result, and the class holds no
 * state.
 */
namespace Quicker.ActionRuntime.Core.Operations.Services;

public sealed class DictOperationsService :
    Quicker.ActionRuntime.Abstractions.Operations.Core.IDictOperations
{
    public Quicker.ActionRuntime.Abstractions.Operations.Core.DictOperationKind ParseOperation(string operationKey)
    {
        return DictVariableOperations.ParseOperation(operationKey);
    }

    public Quicker.ActionRuntime.Abstractions.Operations.Core.DictOperationResult Execute(
        Quicker.ActionRuntime.Abstractions.Operations.Core.DictOperationRequest request)
    {
        return DictVariableOperations.Execute(request);
    }
}
