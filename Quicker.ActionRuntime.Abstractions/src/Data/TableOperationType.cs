/*
 * Table operations a request may name, from row and column edits to CSV, JSON and Excel import and
 * export.
 */
namespace Quicker.ActionRuntime.Abstractions.Operations.Data;

public enum TableOperationType
{
    GetInfo = 0,
    AddRow = 1,
    Update = 2,
    Manage = 3,
    Select = 4,
    Clear = 5,
    DeleteRows = 6,
    DeleteColumns = 7,
    ImportCsv = 8,
    ImportJson = 9,
    ImportExcel = 10,
    ExportText = 11,
    ExportExcel = 12,
    Unsupported = 13
}
