/*
 * URL-opening operations get this typed result from factories that forward to the base generic
 * helpers.
 */
using System.Collections.Generic;

namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 打开 URL 结果。
/// </summary>
public sealed class OpenUrlResult : OperationResultBase
{
    /// <summary>
    /// outputs defaults to null.
    /// </summary>
    public static OpenUrlResult Ok(Dictionary<string, object> outputs = null) => Ok<OpenUrlResult>(outputs);
    public static OpenUrlResult Fail(string message) => Fail<OpenUrlResult>(message);
}
