/*
 * Process operations get a typed result, and the two factories only re-type the base generic
 * helpers.
 */
using System.Collections.Generic;

namespace Quicker.ActionRuntime.Abstractions.Operations.Automation;

/// <summary>
/// 进程操作结果。
/// </summary>
public sealed class ProcessResult : OperationResultBase
{
    /// <summary>
    /// With no outputs argument, null is forwarded.
    /// </summary>
    public static ProcessResult Ok(Dictionary<string, object> outputs = null) => Ok<ProcessResult>(outputs);
    public static ProcessResult Fail(string message) => Fail<ProcessResult>(message);
}
