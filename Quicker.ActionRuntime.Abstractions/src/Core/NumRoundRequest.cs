namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 数值四舍五入请求。
/// </summary>
public sealed class NumRoundRequest
{
    /// <summary>
    /// 数值输入。
    /// </summary>
    public object Number { get; init; }

    /// <summary>
    /// 保留小数位数。
    /// </summary>
    public int Decimals { get; init; }

    /// <summary>
    /// 取整方式：
    /// Round = 四舍五入至最近偶数；
    /// Ceiling = 无条件进位；
    /// Floor = 无条件舍位。
    /// </summary>
    public string Method { get; init; } = "Round";
}
