namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 字典操作请求。
/// </summary>
public sealed class DictOperationRequest
{
    /// <summary>
    /// 字典操作种类。
    /// </summary>
    public required DictOperationKind Operation { get; init; }

    /// <summary>
    /// 调用方提供的操作实例键。
    /// </summary>
    public string OperationKey { get; init; }

    /// <summary>
    /// 字典输入，支持字典、键值对数组或可识别的字符串格式。
    /// </summary>
    public object Dict { get; init; }

    /// <summary>
    /// 当前操作使用的键。
    /// </summary>
    public string Key { get; init; }

    /// <summary>
    /// 添加或更新时写入的值。
    /// </summary>
    public object Value { get; init; }

    /// <summary>
    /// URL 查询字符串类型的可选输出参数。
    /// </summary>
    public string QueryString { get; init; }

    /// <summary>
    /// 获取值时，当键不存在时返回空对象而不是 null。
    /// </summary>
    public bool ReturnEmptyIfKeyNotExist { get; init; }

    /// <summary>
    /// URL 查询字符串解析时是否忽略大小写。
    /// </summary>
    public bool IgnoreCase { get; init; }

    /// <summary>
    /// 获取值时是否继续输出裸值。
    /// </summary>
    public bool IncludeValue { get; init; }
}
