/*
 * Lists the workbook, sheet, row, cell and formatting steps that an Excel read/write request can
 * name.
 */
namespace Quicker.ActionRuntime.Abstractions.Operations.Data;

public enum ExcelReadWriteOperation
{
    LoadWorkbook = 0,
    CreateWorkbook = 1,
    Save = 2,
    GetSheet = 3,
    GetSheetByIndex = 4,
    GetSheetByName = 5,
    CreateSheet = 6,
    GetRow = 7,
    GetCell = 8,
    SetCell = 9,
    MergeCells = 10,
    WriteTableData = 11,
    ReadData = 12,
    BatchReplace = 13,
    SetStyle = 14,
    FreezePane = 15,
    AutoFilter = 16,
    GetCellByValue = 17,
    AddNames = 18,
    /// <summary>
    /// Each member has an explicit number, so reordering members would not change any value.
    /// </summary>
    Unsupported = 19
}
