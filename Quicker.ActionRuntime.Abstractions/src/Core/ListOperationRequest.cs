namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 列表操作请求。
/// </summary>
public sealed class ListOperationRequest
{
    /// <summary>
    /// 列表操作种类。
    /// </summary>
    public required ListOperationKind Operation { get; init; }

    /// <summary>
    /// 调用方提供的操作实例键。
    /// </summary>
    public string OperationKey { get; init; }

    /// <summary>
    /// 主列表输入。
    /// </summary>
    public object List { get; init; }

    /// <summary>
    /// 第二列表输入；例如比较列表。
    /// </summary>
    public object List2 { get; init; }

    /// <summary>
    /// 从零开始的索引位置。
    /// </summary>
    public int Pos { get; init; }

    /// <summary>
    /// 当前操作使用的文本项。
    /// </summary>
    public string Item { get; init; }

    /// <summary>
    /// 匹配或截取操作使用的模式。
    /// </summary>
    public string Pattern { get; init; }

    /// <summary>
    /// 截取结果指定数量。
    /// </summary>
    public int Length { get; init; } = 1;

    /// <summary>
    /// 对匹配结果按相关性排序。
    /// </summary>
    public bool OrderByScore { get; init; }

    /// <summary>
    /// 谓词操作是否额外输出裸值。
    /// </summary>
    public bool IncludeValue { get; init; }

    /// <summary>
    /// 谓词操作是否额外输出是否为空。
    /// </summary>
    public bool IncludeIsEmpty { get; init; }

    /// <summary>
    /// 谓词操作是否额外输出长度。
    /// </summary>
    public bool IncludeLength { get; init; }

    /// <summary>
    /// 查找索引操作是否额外输出索引。
    /// </summary>
    public bool IncludeIndex { get; init; }

    /// <summary>
    /// 筛选操作是否额外输出被排除的项目。
    /// </summary>
    public bool IncludeFilterOutItems { get; init; }
}
