namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 布尔逻辑求值请求。
/// </summary>
public sealed class NumEvalRequest
{
    /// <summary>
    /// 当前运行时上下文，用于替换表达式中的 {$ 变量名}。
    /// </summary>
    public required IRuntimeContext Context { get; init; }

    /// <summary>
    /// 布尔表达式字符串。
    /// </summary>
    public required string Expression { get; init; }
}
