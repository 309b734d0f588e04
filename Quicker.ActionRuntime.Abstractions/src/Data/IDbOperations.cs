/*
 * Database contract: type and operation keys are parsed into enums, then a request is executed.
 */
namespace Quicker.ActionRuntime.Abstractions.Operations.Data;

public interface IDbOperations
{
    DbTypeKind ParseDbType(string dbTypeKey);
    DbOperationType ParseOperation(string operationKey);
    DbOperationResult Execute(DbOperationRequest request);
}
