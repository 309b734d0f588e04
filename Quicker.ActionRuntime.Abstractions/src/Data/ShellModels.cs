/*
 * Request and result shapes for database, spreadsheet range, spreadsheet read/write, HTML
 * extraction and data-table steps. Each request carries a typed operation and an optional string
 * key beside it, plus loose fields whose use depends on that operation. Every result type except
 * HtmlExtractResult only hides the base class's factories, so Ok and Fail return the derived type.
 * HtmlExtractResult also keeps its extracted value in a property and, on success, in Outputs under
 * the key value.
 */
namespace Quicker.ActionRuntime.Abstractions.Operations.Data;

// ========== DbOperation ==========

public sealed class DbOperationRequest
{
    public required DbTypeKind DbType { get; init; }

    public string? DbTypeKey { get; init; }

    public required string ConnectionString { get; init; }

    public required string Sql { get; init; }

    public object? SqlParam { get; init; }

    public int? CommandTimeoutSeconds { get; init; }

    public required DbOperationType Operation { get; init; }

    public string? OperationKey { get; init; }

    /// <summary>
    /// Each Include flag asks for one extra output form (data table, list, first item, row count).
    /// All of them default to false.
    /// </summary>
    public bool IncludeDataTableResult { get; init; }

    public bool IncludeListResult { get; init; }

    public bool IncludeFirstItem { get; init; }

    public bool IncludeRowCount { get; init; }
}

public sealed class DbOperationResult : Quicker.ActionRuntime.Abstractions.Operations.OperationResultBase
{
    /// <summary>
    /// The new modifier hides the base class's static Ok and Fail so these factories return
    /// DbOperationResult. Each result type below repeats the same pattern for its own type.
    /// </summary>
    public static new DbOperationResult Ok(Dictionary<string, object?>? outputs = null) =>
        Quicker.ActionRuntime.Abstractions.Operations.OperationResultBase.Ok<DbOperationResult>(outputs);

    public static new DbOperationResult Fail(string message) =>
        Quicker.ActionRuntime.Abstractions.Operations.OperationResultBase.Fail<DbOperationResult>(message);
}

// ========== ExcelRange ==========

public sealed class ExcelRangeRequest
{
    public required ExcelRangeOperation Operation { get; init; }

    public string? OperationKey { get; init; }

    public object? Range { get; init; }

    public object? Worksheet { get; init; }

    public string? SubRange { get; init; }

    public object? Value { get; init; }

    public string? CellSize { get; init; }

    public string? Style { get; init; }

    public string? Methods { get; init; }

    public string? ReplaceWhat { get; init; }

    public string? ReplaceTo { get; init; }

    public bool ReplaceEscapeWhat { get; init; }

    public bool ReplaceMatchCase { get; init; }

    /// <summary>
    /// ReplaceEscapeTo defaults to true while ReplaceEscapeWhat defaults to false, so a request
    /// that sets neither treats the two sides of a replace differently.
    /// </summary>
    public bool ReplaceEscapeTo { get; init; } = true;
}

public sealed class ExcelRangeResult : Quicker.ActionRuntime.Abstractions.Operations.OperationResultBase
{
    public static new ExcelRangeResult Ok(Dictionary<string, object?>? outputs = null) =>
        Quicker.ActionRuntime.Abstractions.Operations.OperationResultBase.Ok<ExcelRangeResult>(outputs);

    public static new ExcelRangeResult Fail(string message) =>
        Quicker.ActionRuntime.Abstractions.Operations.OperationResultBase.Fail<ExcelRangeResult>(message);
}

// ========== ExcelReadWrite ==========

public sealed class ExcelReadWriteRequest
{
    public required ExcelReadWriteOperation Operation { get; init; }

    public string? OperationKey { get; init; }

    public string? FilePath { get; init; }

    public string? FileType { get; init; }

    public object? Workbook { get; init; }

    public object? Worksheet { get; init; }

    public string? SheetIndex { get; init; }

    public string? SheetName { get; init; }

    public bool CreateSheetIfNotExist { get; init; }

    public string? CellAddress { get; init; }

    public string? CellRange { get; init; }

    /// <summary>
    /// RowIndex and CellIndex are ints that default to 0, while SheetIndex is a nullable string.
    /// </summary>
    public int RowIndex { get; init; }

    public int CellIndex { get; init; }

    public object? CellValue { get; init; }

    public string? CellType { get; init; }

    public object? SourceData { get; init; }

    public string? ColumnMapping { get; init; }

    /// <summary>
    /// Defaults to true, so a title row is written unless the request turns it off.
    /// </summary>
    public bool WriteTitleRow { get; init; } = true;

    public string? ReadDataMap { get; init; }

    public object? ReplaceDict { get; init; }

    public string? ReplacePrefixSuffix { get; init; }

    public string? StyleData { get; init; }

    public string? NamesData { get; init; }

    public bool ReturnAllMatchingCells { get; init; }
}

public sealed class ExcelReadWriteResult : Quicker.ActionRuntime.Abstractions.Operations.OperationResultBase
{
    public static new ExcelReadWriteResult Ok(Dictionary<string, object?>? outputs = null) =>
        Quicker.ActionRuntime.Abstractions.Operations.OperationResultBase.Ok<ExcelReadWriteResult>(outputs);

    public static new ExcelReadWriteResult Fail(string message) =>
        Quicker.ActionRuntime.Abstractions.Operations.OperationResultBase.Fail<ExcelReadWriteResult>(message);
}

// ========== HtmlExtract ==========

public sealed class HtmlExtractRequest
{
    public required HtmlExtractOperation Operation { get; init; }

    public object? Source { get; init; }

    public string? Encoding { get; init; }

    public string? XPath { get; init; }

    public HtmlSelectTarget SelectTarget { get; init; }

    public HtmlReturnType ReturnType { get; init; }

    public string? Attribute { get; init; }

    public object? WriteToSheet { get; init; }
}

public sealed class HtmlExtractResult : Quicker.ActionRuntime.Abstractions.Operations.OperationResultBase
{
    public object? Value { get; init; }

    /// <summary>
    /// A null value gives an empty outputs dictionary with the default comparer. Otherwise the
    /// dictionary holds one entry, value, with a case-insensitive key, so a lookup of Value also
    /// finds it.
    /// </summary>
    public static HtmlExtractResult Succeeded(object? value)
    {
        var dict = value is null
            ? new Dictionary<string, object?>()
            : new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase) { ["value"] = value };

        return new HtmlExtractResult
        {
            IsSuccess = true,
            Value = value,
            Outputs = dict,
        };
    }

    /// <summary>
    /// Sets Value to an empty string rather than null and leaves Outputs as the base class's
    /// default.
    /// </summary>
    public static HtmlExtractResult Failed(string message) =>
        new()
        {
            IsSuccess = false,
            ErrorMessage = message,
            Value = string.Empty,
        };
}

// ========== TableOperation ==========

public sealed class TableOperationRequest
{
    public required TableOperationType Operation { get; init; }

    public string? OperationKey { get; init; }

    public required System.Data.DataTable Table { get; init; }

    public object? RowData { get; init; }

    public string? DataText { get; init; }

    public string? FilterExpression { get; init; }

    public string? DeleteColumns { get; init; }

    public string? Sort { get; init; }

    /// <summary>
    /// StartRowNum defaults to 1 and ClearOldRows to true. Every other field defaults to null or
    /// false.
    /// </summary>
    public int StartRowNum { get; init; } = 1;

    public string? ExportColumns { get; init; }

    public string? ExcelFilePath { get; init; }

    public string? SheetName { get; init; }

    public bool ClearOldRows { get; init; } = true;

    public string? CsvDelimiter { get; init; }

    public bool IncludeFirstRowOutput { get; init; }
}

public sealed class TableOperationResult : Quicker.ActionRuntime.Abstractions.Operations.OperationResultBase
{
    public static new TableOperationResult Ok(Dictionary<string, object?>? outputs = null) =>
        Quicker.ActionRuntime.Abstractions.Operations.OperationResultBase.Ok<TableOperationResult>(outputs);

    public static new TableOperationResult Fail(string message) =>
        Quicker.ActionRuntime.Abstractions.Operations.OperationResultBase.Fail<TableOperationResult>(message);
}
