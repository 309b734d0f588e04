using System.Collections.Generic;

namespace Quicker.ActionRuntime.Abstractions.Operations.Automation;

/// <summary>
/// Windows 系统操作请求结果。
/// </summary>
public sealed class SystemOperationResult : OperationResultBase
{
    /// <summary>
    /// 创建成功结果。
    /// </summary>
    /// <param name="outputs">当次请求投影后的输出字段。</param>
    public static SystemOperationResult Ok(Dictionary<string, object> outputs = null) => Ok<SystemOperationResult>(outputs);

    /// <summary>
    /// 创建失败结果。
    /// </summary>
    /// <param name="message">失败原因。</param>
    public static SystemOperationResult Fail(string message) => Fail<SystemOperationResult>(message);
}
