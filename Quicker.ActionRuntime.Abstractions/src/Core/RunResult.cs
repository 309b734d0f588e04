/*
 * Program-run outcomes use this type, built by forwarding to the base generic factories.
 */
using System.Collections.Generic;

namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 程序运行结果。
/// </summary>
public sealed class RunResult : OperationResultBase
{
    public static RunResult Ok(Dictionary<string, object> outputs = null) => Ok<RunResult>(outputs);
    /// <summary>
    /// The message goes to the base helper unchanged.
    /// </summary>
    public static RunResult Fail(string message) => Fail<RunResult>(message);
}
