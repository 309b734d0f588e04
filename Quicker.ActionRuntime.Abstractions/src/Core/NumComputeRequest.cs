namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 数学计算求值请求。
/// </summary>
public sealed class NumComputeRequest
{
    /// <summary>
    /// 当前运行时上下文，用于替换表达式中的 {$ 变量名}。
    /// </summary>
    public required IRuntimeContext Context { get; init; }

    /// <summary>
    /// 数学表达式字符串。
    /// </summary>
    public required string Expression { get; init; }

    /// <summary>
    /// 是否将表达式中的 {$ 变量名} 替换为上下文变量值。
    /// </summary>
    public bool UseVariables { get; init; } = true;
}
