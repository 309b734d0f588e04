namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 状态存储请求。
/// </summary>
public sealed class StateStorageRequest
{
    /// <summary>
    /// 状态操作种类。
    /// </summary>
    public required StateStorageKind Operation { get; init; }

    /// <summary>
    /// 调用方提供的操作实例键。
    /// </summary>
    public string OperationKey { get; init; }

    /// <summary>
    /// 当前操作涉及的存储键。
    /// </summary>
    public string Key { get; init; }

    /// <summary>
    /// 写入值。
    /// </summary>
    public object Value { get; init; }

    /// <summary>
    /// 变量作用域。Temp 表示当前运行内存；Setting 表示 Quicker 设置中的持久变量。
    /// </summary>
    public string Scope { get; init; }

    /// <summary>
    /// Get 操作是否额外输出裸值。
    /// </summary>
    public bool IncludeValue { get; init; }
}
