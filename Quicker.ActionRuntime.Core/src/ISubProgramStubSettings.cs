/*
 * Setting read by SubProgramStubSupport from RuntimeServices: the text that stub (empty)
 * sub-programs return. A blank value keeps the built-in "mock-subprogram-result".
 */
namespace Quicker.ActionRuntime.Core;

/// <summary>
/// 空子程序（桩）返回值设置。
/// </summary>
public interface ISubProgramStubSettings
{
    /// <summary>
    /// 桩子程序返回的文本；为空时使用默认文本。
    /// </summary>
    string? ResultText { get; }
}
