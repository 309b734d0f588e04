/*
 * Exposes Explorer-specific Ok and Fail factories that forward to the generic helpers on
 * OperationResultBase.
 */
using System.Collections.Generic;

namespace Quicker.ActionRuntime.Abstractions.Operations.Automation;

/// <summary>
/// 资源管理器操作结果。
/// </summary>
public sealed class ExplorerResult : OperationResultBase
{
    /// <summary>
    /// Null outputs, the default, go to the base helper as given.
    /// </summary>
    public static ExplorerResult Ok(Dictionary<string, object> outputs = null) => Ok<ExplorerResult>(outputs);
    public static ExplorerResult Fail(string message) => Fail<ExplorerResult>(message);
}
