namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// GUID 生成请求。
/// </summary>
public sealed class NewGuidRequest
{
    /// <summary>
    /// GUID 格式：N（32位hex）/D（带连字符）/B（带花括号）/P（带圆括号）。
    /// 默认 <c>D</c>。
    /// </summary>
    public string Format { get; init; } = "D";
}

/// <summary>
/// 随机数生成请求。
/// </summary>
public sealed class RandomNumberRequest
{
    /// <summary>
    /// 下限（包含）。
    /// </summary>
    public double Min { get; init; }
    /// <summary>
    /// 上限。整数生成时实际上限为 Max（exclusive）。
    /// </summary>
    public double Max { get; init; } = 100;
    /// <summary>
    /// 是否生成整数。
    /// </summary>
    public bool IsInt { get; init; } = true;
}
