/*
 * Path-dialog outcomes use this sealed type, and its factories re-type the generic Ok and Fail on
 * the base class.
 */
using System.Collections.Generic;

namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 选择路径对话框结果。
/// </summary>
public sealed class SelectPathResult : OperationResultBase
{
    /// <summary>
    /// outputs is null when omitted.
    /// </summary>
    public static SelectPathResult Ok(Dictionary<string, object> outputs = null) => Ok<SelectPathResult>(outputs);
    public static SelectPathResult Fail(string message) => Fail<SelectPathResult>(message);
}
