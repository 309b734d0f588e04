namespace Quicker.ActionRuntime.Abstractions.Operations.Automation;

/// <summary>
/// IME 输入法控制请求。
/// </summary>
public sealed class ImeControlRequest
{
    /// <summary>
    /// IME 控制种类。
    /// </summary>
    public required ImeControlKind Operation { get; init; }

    /// <summary>
    /// 切换目标 IME 名称。
    /// </summary>
    public string ImeName { get; init; }

    /// <summary>
    /// 是否额外输出当前 IME 名称。
    /// </summary>
    public bool IncludeCurrentIme { get; init; }
}
