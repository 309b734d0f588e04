namespace Quicker.ActionRuntime.Abstractions.Operations.Automation;

/// <summary>
/// 网页/应用控制请求。
/// </summary>
public sealed class AppControlRequest
{
    /// <summary>
    /// 应用控制种类。
    /// </summary>
    public required AppControlKind App { get; init; }

    /// <summary>
    /// 操作名称（如 TakeScreenshot、LoadUrl、Js 等）。
    /// </summary>
    public required string Operation { get; init; }

    /// <summary>
    /// 字符串参数。
    /// </summary>
    public string Arguments { get; init; }

    /// <summary>
    /// 参数对象（页数、坐标、选项等）。
    /// </summary>
    public object Parameters { get; init; }

    /// <summary>
    /// 是否包含裸值输出。
    /// </summary>
    public bool IncludeValue { get; init; }
}
