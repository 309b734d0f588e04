namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 时间添加选项。
/// </summary>
public sealed class TimeAddOptions
{
    /// <summary>
    /// 添加年数。
    /// </summary>
    public int AddYears { get; init; }
    /// <summary>
    /// 添加月数。
    /// </summary>
    public int AddMonths { get; init; }
    /// <summary>
    /// 添加天数。
    /// </summary>
    public int AddDays { get; init; }
    /// <summary>
    /// 添加小时。
    /// </summary>
    public int AddHours { get; init; }
    /// <summary>
    /// 添加分钟。
    /// </summary>
    public int AddMinutes { get; init; }
    /// <summary>
    /// 添加秒数。
    /// </summary>
    public int AddSeconds { get; init; }
}

/// <summary>
/// 时间解析选项。
/// </summary>
public sealed class TimeParseOptions
{
    /// <summary>
    /// 输入时间字符串的格式。
    /// </summary>
    public string InputFormat { get; init; }
    /// <summary>
    /// 是否按 UTC 时间解析。
    /// </summary>
    public bool UseUtc { get; init; }
}
