/*
 * Parses a read/write operation key into ExcelReadWriteOperation, then executes a request.
 */
namespace Quicker.ActionRuntime.Abstractions.Operations.Data;

public interface IExcelReadWriteOperations
{
    ExcelReadWriteOperation ParseOperation(string operationKey);
    ExcelReadWriteResult Execute(ExcelReadWriteRequest request);
}
