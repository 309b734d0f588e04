/*
 * List operations use this result, and each factory closes the base generic method over
 * ListOperationResult.
 */
using System.Collections.Generic;

namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 列表操作结果。
/// </summary>
public sealed class ListOperationResult : OperationResultBase
{
    /// <summary>
    /// When called with no outputs, it forwards null.
    /// </summary>
    public static ListOperationResult Ok(Dictionary<string, object> outputs = null) => Ok<ListOperationResult>(outputs);
    public static ListOperationResult Fail(string message) => Fail<ListOperationResult>(message);
}
