namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 类型转换请求。
/// </summary>
public sealed class TimeCoerceRequest
{
    /// <summary>
    /// 待转换的时间值。
    /// 支持 <c>DateTime</c>、Unix 时间戳、日期字符串格式。
    /// </summary>
    public object Value { get; init; }
}
