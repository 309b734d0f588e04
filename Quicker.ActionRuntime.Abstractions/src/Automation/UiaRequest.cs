namespace Quicker.ActionRuntime.Abstractions.Operations.Automation;

/// <summary>
/// UI Automation 操作请求基类。
/// </summary>
public class UiaRequest
{
    /// <summary>
    /// UIA 操作种类。
    /// </summary>
    public required UiaOperationKind Operation { get; init; }

    /// <summary>
    /// 调用方提供的操作实例键。
    /// </summary>
    public string OperationKey { get; init; }

    /// <summary>
    /// UIAutomation.FindAll 使用的搜索表达式。
    /// </summary>
    public string Selector { get; init; }

    /// <summary>
    /// GetValue / SetValue 操作使用的属性名。可选值：
    /// <c>NameProperty</c>, <c>ValueProperty</c>, <c>FullDescriptionProperty</c>,
    /// <c>BoundingRectangleProperty</c>, <c>AcceleratorKeyProperty</c>, <c>AccessKeyProperty</c>,
    /// <c>AutomationIdProperty</c>, <c>ClassNameProperty</c>, <c>ClientClickablePointProperty</c>,
    /// <c>ControlTypeProperty</c>, <c>ItemStatusProperty</c>, <c>LabeledByProperty</c>.
    /// </summary>
    public string PropertyName { get; init; }

    /// <summary>
    /// 设置操作要写入的值。
    /// </summary>
    public object Value { get; init; }

    /// <summary>
    /// 等待元素超时时间（毫秒）。传 0 则直接返回（无需等待）。
    /// </summary>
    public int TimeoutMs { get; init; } = 5000;

    /// <summary>
    /// 是否包含元素信息输出。
    /// </summary>
    public bool IncludeElement { get; init; }

    /// <summary>
    /// 是否包含属性值输出。
    /// </summary>
    public bool IncludePropertyValue { get; init; }
}
