/*
 * Parses a range operation key, then executes a range request.
 */
namespace Quicker.ActionRuntime.Abstractions.Operations.Data;

public interface IExcelRangeOperations
{
    ExcelRangeOperation ParseOperation(string operationKey);
    ExcelRangeResult Execute(ExcelRangeRequest request);
}
