/*
 * Mouse operations return this type, and each factory closes the base generic method over
 * MouseResult.
 */
using System.Collections.Generic;

namespace Quicker.ActionRuntime.Abstractions.Operations.Automation;

/// <summary>
/// 鼠标操作结果。
/// </summary>
public sealed class MouseResult : OperationResultBase
{
    /// <summary>
    /// outputs defaults to null and is handed on without inspection.
    /// </summary>
    public static MouseResult Ok(Dictionary<string, object> outputs = null) => Ok<MouseResult>(outputs);
    public static MouseResult Fail(string message) => Fail<MouseResult>(message);
}
