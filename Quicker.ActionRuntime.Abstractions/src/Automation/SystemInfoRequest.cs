namespace Quicker.ActionRuntime.Abstractions.Operations.Automation;

/// <summary>
/// 系统信息请求。
/// </summary>
public sealed class SystemInfoRequest
{
    /// <summary>
    /// 系统信息种类。
    /// </summary>
    public required SystemInfoKind Kind { get; init; }

    /// <summary>
    /// 环境变量名。
    /// </summary>
    public string Key { get; init; }

    /// <summary>
    /// 是否额外输出值。
    /// </summary>
    public bool IncludeValue { get; init; }
}
