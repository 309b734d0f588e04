/*
 * Option and result shapes for writing text files and checking a path. The path-check catalog's
 * generated assignments read PathCheckResult's properties by name.
 */
namespace Quicker.ActionRuntime.Abstractions.Operations.File;

// ========== WriteTextFile ==========

public sealed class WriteTextFileOptions
{
    public string? NewLineChars { get; init; }

    public bool AddNewLine { get; init; }

    public string? Encoding { get; init; }

    public bool AddUtf8Bom { get; init; }

    public bool AppendMode { get; init; }
}

// ========== CheckPath ==========

public sealed class PathCheckOptions
{
    public bool IncludeDirectoryStats { get; init; }
}

public sealed class PathCheckResult
{
    public bool Exists { get; init; }

    public bool IsFile { get; init; }

    public bool IsFolder { get; init; }

    public long FileLength { get; init; }

    public DateTime CreateTime { get; init; }

    public DateTime EditTime { get; init; }

    public bool IsReadonly { get; init; }

    public bool IsHidden { get; init; }

    public bool IsSystem { get; init; }

    /// <summary>
    /// FileCount and TotalLength are nullable, unlike the other fields. The catalog asks for
    /// directory stats only when one of these two outputs is mapped.
    /// </summary>
    public int? FileCount { get; init; }

    public long? TotalLength { get; init; }
}
