/*
 * Wraps the generic base factories so app-control callers get a concrete AppControlResult back.
 */
using System.Collections.Generic;

namespace Quicker.ActionRuntime.Abstractions.Operations.Automation;

/// <summary>
/// 网页/应用控制结果。
/// </summary>
public sealed class AppControlResult : OperationResultBase
{
    /// <summary>
    /// Omitted outputs reach the base helper as null.
    /// </summary>
    public static AppControlResult Ok(Dictionary<string, object> outputs = null) => Ok<AppControlResult>(outputs);
    public static AppControlResult Fail(string message) => Fail<AppControlResult>(message);
}
