/*
 * Parses a table operation key into TableOperationType, then executes a table request.
 */
namespace Quicker.ActionRuntime.Abstractions.Operations.Data;

public interface ITableOperations
{
    TableOperationType ParseOperation(string operationKey);
    TableOperationResult Execute(TableOperationRequest request);
}
