/*
 * Result of fetching selected files: Ok and Fail delegate to OperationResultBase, so the returned
 * static type is GetSelectedFilesResult.
 */
using System.Collections.Generic;

namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 获取选中文件结果。
/// </summary>
public sealed class GetSelectedFilesResult : OperationResultBase
{
    /// <summary>
    /// outputs is optional and is null by default.
    /// </summary>
    public static GetSelectedFilesResult Ok(Dictionary<string, object> outputs = null) => Ok<GetSelectedFilesResult>(outputs);
    public static GetSelectedFilesResult Fail(string message) => Fail<GetSelectedFilesResult>(message);
}
