namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 分隔选项。
/// </summary>
public sealed class SplitOptions
{
    /// <summary>
    /// 分隔符字符。默认为 ","。
    /// </summary>
    public string Separator { get; init; } = ",";
    /// <summary>
    /// 是否移除空项。
    /// </summary>
    public bool RemoveEmpty { get; init; } = true;
    /// <summary>
    /// 分隔符是否转义。
    /// </summary>
    public bool EscapeSeparator { get; init; }
    /// <summary>
    /// 是否使用多字符分隔符。
    /// </summary>
    public bool MultiSeparator { get; init; }
}
