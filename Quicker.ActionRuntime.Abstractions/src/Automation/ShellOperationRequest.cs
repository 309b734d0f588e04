namespace Quicker.ActionRuntime.Abstractions.Operations.Automation;

/// <summary>
/// Shell 操作请求。
/// </summary>
public sealed class ShellOperationRequest
{
    /// <summary>
    /// Shell 操作种类。
    /// </summary>
    public required ShellOperationKind Operation { get; init; }

    /// <summary>
    /// 操作路径。GetSpecialFolder 操作使用。
    /// </summary>
    public string Path { get; init; }
}
