/*
 * Operation kinds of the database and spreadsheet-range steps. The Parse members of IDbOperations
 * and IExcelRangeOperations map type text to these values, with Unsupported for anything else.
 */
namespace Quicker.ActionRuntime.Abstractions.Operations.Data;

public enum DbTypeKind
{
    SqlServer = 0,
    MySql = 1,
    Sqlite = 2,
    PostgreSql = 3,
    Oracle = 4,
    Unsupported = 5
}

public enum DbOperationType
{
    /// <summary>
    /// 查询，输出数据表、列表、首项或行数。
    /// </summary>
    Query = 0,

    /// <summary>
    /// 执行不返回结果集的语句，输出受影响行数。
    /// </summary>
    NonQuery = 1,

    /// <summary>
    /// 返回第一行第一列。
    /// </summary>
    Scalar = 2,

    Unsupported = 3
}

public enum ExcelRangeOperation
{
    GetValue = 0,
    SetValue = 1,
    GetSubRange = 2,
    SetCellSize = 3,
    SetStyle = 4,
    CallMethods = 5,
    Replace = 6,
    Unsupported = 7
}
