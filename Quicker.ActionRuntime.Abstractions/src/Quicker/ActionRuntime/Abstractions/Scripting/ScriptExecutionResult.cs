/*
 * Transports the outcome of an external script or command run between the script step and a host
 * implementation, and is built through the Succeeded and Failed factories.
 */
using System.Collections.Generic;

namespace Quicker.ActionRuntime.Abstractions.Scripting;

/// <summary>
/// RE <c>ScriptExecutionResult</c>（<c>IsSuccess/ExitCode/ErrorMessage/ReturnValues</c>）；仅作为
/// <c>ExecuteScriptCode</c> 与宿主实现之间的传输模型，不替代 ExecuteCSharp 复用的强类型
/// <c>Operations.Scripting.ScriptExecutionResult</c>。
/// </summary>
public sealed class ScriptExecutionResult
{
    public bool IsSuccess { get; init; }

    /// <summary>ExecuteCommand 等直接跑外部命令的执行器使用；ExecuteScript/ExecuteCSharp 路径忽略本字段。</summary>
    public int ExitCode { get; init; }

    public string? ErrorMessage { get; init; }

    public IReadOnlyDictionary<string, object>? ReturnValues { get; init; }

    public static ScriptExecutionResult Succeeded(int exitCode = 0, IReadOnlyDictionary<string, object>? returnValues = null)
        => new() { IsSuccess = true, ExitCode = exitCode, ReturnValues = returnValues };

    /// <summary>
    /// Defaults to exit code 1, against 0 for Succeeded, so the exit code and IsSuccess agree
    /// unless a code is passed in; ReturnValues stays null here.
    /// </summary>
    public static ScriptExecutionResult Failed(string message, int exitCode = 1)
        => new() { IsSuccess = false, ExitCode = exitCode, ErrorMessage = message };
}
