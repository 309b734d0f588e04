/*
 * Reports one C# script run; the Succeeded factory sets only ReturnValue and Failed sets only
 * ErrorMessage, so a result built by Failed has a null ReturnValue.
 */
namespace Quicker.ActionRuntime.Abstractions.Scripting;

/// <summary>
/// 宿主侧 C# 脚本执行结果的传输模型。真正的会话级（脚本变量 / 结果 / 引用 / 静态引入）状态
/// 由 <c>IScriptSession</c> 实现维护，与 <c>Quicker.Domain.Models.ScriptSessions</c> 镜像。
/// </summary>
public sealed class CsScriptExecutionResult
{
    public bool IsSuccess { get; init; }

    public string? ErrorMessage { get; init; }

    /// <summary>对应 <c>e.ReturnValue</c>；void 入口返回 null。</summary>
    public object? ReturnValue { get; init; }

    public static CsScriptExecutionResult Succeeded(object? returnValue = null)
        => new() { IsSuccess = true, ReturnValue = returnValue };

    public static CsScriptExecutionResult Failed(string message)
        => new() { IsSuccess = false, ErrorMessage = message };
}
