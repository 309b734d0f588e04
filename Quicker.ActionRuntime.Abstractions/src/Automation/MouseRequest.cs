namespace Quicker.ActionRuntime.Abstractions.Operations.Automation;

/// <summary>
/// 鼠标操作请求。
/// </summary>
public sealed class MouseRequest
{
    /// <summary>
    /// 鼠标操作种类。
    /// </summary>
    public required MouseOperationKind Operation { get; init; }

    /// <summary>
    /// 目标 X 坐标。
    /// </summary>
    public int X { get; init; }

    /// <summary>
    /// 目标 Y 坐标。
    /// </summary>
    public int Y { get; init; }

    /// <summary>
    /// 拖拽终点 X 坐标。
    /// </summary>
    public int ToX { get; init; }

    /// <summary>
    /// 拖拽终点 Y 坐标。
    /// </summary>
    public int ToY { get; init; }

    /// <summary>
    /// 按下的按钮：Left（默认）、Right 或 Middle。
    /// </summary>
    public string Button { get; init; }

    /// <summary>
    /// 滚轮滚动量，正数向上滚，负数向下滚。
    /// </summary>
    public int WheelDelta { get; init; }

    /// <summary>
    /// 操作间延时（毫秒）。
    /// </summary>
    public int DelayMs { get; init; }
}
