/*
 * Operation kinds of the core variable, file, colour, compare, state, path and zip steps. Each
 * step's Parse helper maps its type text to one of these values; the last member (Unsupported or
 * Unknown) is what an unrecognised type text gives.
 */
namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 字典操作种类。
/// </summary>
public enum DictOperationKind
{
    Get,
    Set,
    SetOriginValue,
    Remove,
    Clear,
    KeyList,
    ValueList,
    Reverse,
    QueryStringToDict,
    DictToQueryString,
    DictToQueryStringNoEncode,
    Unsupported
}

/// <summary>
/// 列表操作种类。
/// </summary>
public enum ListOperationKind
{
    None,
    GetAt,
    Append,
    InsertAt,
    SetAt,
    Remove,
    RemoveAllByValue,
    RemoveAt,
    RemoveByMatch,
    RemoveByNotMatch,
    Clear,
    SortAsc,
    SortDesc,
    SortAscNature,
    SortByFileSizeAsc,
    SortByFileSizeDesc,
    SortByCreationTimeDesc,
    SortByCreationTimeAsc,
    SortByLastAccessTimeDesc,
    SortByLastAccessTimeAsc,
    SortByLastWriteTimeDesc,
    SortByLastWriteTimeAsc,
    Reverse,
    Sub,
    Concat,
    Distinct,
    IndexOf,
    FilterByRegex,
    FilterByDefault,
    FilterByContains,
    FilterByStarts,
    FilterByEnds,
    Unsupported
}

/// <summary>
/// 文件操作种类。
/// </summary>
public enum FileOperationKind
{
    DeleteFile,
    DeleteEmptyFolder,
    MakeDir,
    CreateFile,
    CopyTo,
    CopyInto,
    CopyFile,
    MoveFile,
    MoveInto,
    Rename,
    EnumFiles,
    EnumDirs,
    Unsupported
}

/// <summary>
/// 颜色操作种类。
/// </summary>
public enum ColorOperationKind
{
    FromString,
    ToHex,
    ToRgb,
    Lighten,
    Darken,
    Mix,
    Unknown
}

/// <summary>
/// 比较种类，字符串比较与数字比较共用。
/// </summary>
public enum CompareKind
{
    GreaterThan,
    GreaterThanOrEqual,
    Equal,
    LessThan,
    LessThanOrEqual,
    Contains,
    StartsWith,
    EndsWith,
    Match,
    PinyinMatch,
    Unknown
}

/// <summary>
/// 状态存储操作种类。Get、Set、Delete 是步骤模块对 Load、Save、Remove 的称呼，取值相同。
/// </summary>
public enum StateStorageKind
{
    Load,
    Save,
    Remove,
    Clear,
    Unknown,
    Get = Load,
    Set = Save,
    Delete = Remove
}

/// <summary>
/// 路径操作种类。
/// </summary>
public enum PathExtractionKind
{
    /// <summary>
    /// 拆分路径，输出 name、nameNoExt、directory、extension。
    /// </summary>
    PathBreak,

    /// <summary>
    /// 合并 Path 至 Path4。
    /// </summary>
    PathMerge,

    /// <summary>
    /// 修改扩展名。
    /// </summary>
    ChangeExtension,

    /// <summary>
    /// 替换文件名、扩展名或目录。
    /// </summary>
    PathReplace,

    Unsupported
}

/// <summary>
/// 压缩/解压操作种类。
/// </summary>
public enum ZipOperationKind
{
    /// <summary>
    /// 把 SourcePath 压缩为 TargetZipFile。
    /// </summary>
    Zip,

    /// <summary>
    /// 压缩 SourcePath 的内容，不含基文件夹本身。
    /// </summary>
    ZipNoBase,

    /// <summary>
    /// 压缩文件夹，KeepBaseFolder 决定是否保留基文件夹。
    /// </summary>
    ZipFolder,

    /// <summary>
    /// 把 SourceZipFile 解压到 OutputPath。
    /// </summary>
    Unzip,

    /// <summary>
    /// 列出 SourceZipFile 中的文件。
    /// </summary>
    ZipSubfiles,

    Unsupported
}
