namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 数值格式化请求。
/// </summary>
public sealed class NumFormatRequest
{
    /// <summary>
    /// 数值输入。
    /// </summary>
    public object Number { get; init; }

    /// <summary>
    /// 格式化字符串。默认 "G"（最接近原始值的形式）。
    /// </summary>
    public string Format { get; init; } = "G";
}
