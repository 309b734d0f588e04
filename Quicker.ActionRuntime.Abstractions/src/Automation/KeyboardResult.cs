/*
 * Gives keyboard operations a typed result by forwarding Ok and Fail to the base generic helpers.
 */
using System.Collections.Generic;

namespace Quicker.ActionRuntime.Abstractions.Operations.Automation;

/// <summary>
/// 键盘操作结果。
/// </summary>
public sealed class KeyboardResult : OperationResultBase
{
    public static KeyboardResult Ok(Dictionary<string, object> outputs = null) => Ok<KeyboardResult>(outputs);
    /// <summary>
    /// The failure message is passed to the base helper unchanged.
    /// </summary>
    public static KeyboardResult Fail(string message) => Fail<KeyboardResult>(message);
}
