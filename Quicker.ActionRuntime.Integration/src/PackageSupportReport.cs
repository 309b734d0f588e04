namespace Quicker.ActionRuntime.Integration;

/// <summary>
/// 动作包支持性分析报告。
/// </summary>
public sealed class PackageSupportReport
{
    /// <summary>
    /// 受支持的步骤键（按名称排序）。
    /// </summary>
    public required IReadOnlyList<string> SupportedStepKeys { get; init; }

    /// <summary>
    /// 不受支持的步骤键（按名称排序）。
    /// </summary>
    public required IReadOnlyList<string> UnsupportedStepKeys { get; init; }

    /// <summary>
    /// 不受支持步骤的详情，包含所需模块包与实现层级。
    /// </summary>
    public required IReadOnlyList<UnsupportedStepDetail> UnsupportedStepDetails { get; init; }

    /// <summary>
    /// 使用到的不同步骤键总数。
    /// </summary>
    public int TotalStepCount { get; init; }

    /// <summary>
    /// 是否所有步骤均受支持。
    /// </summary>
    public bool IsFullySupported => UnsupportedStepKeys.Count == 0;
}
