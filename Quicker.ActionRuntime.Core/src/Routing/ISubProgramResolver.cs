/*
 * Host hook that supplies sub-programs an action does not embed, such as shared sub-programs.
 * RuntimeContext.FindSubProgram asks a resolver registered in RuntimeServices first and falls back
 * to the sub-programs along its own scope chain when the resolver returns null.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Core.Routing;

/// <summary>
/// 子程序解析器：按名称提供动作之外的子程序。
/// </summary>
public interface ISubProgramResolver
{
    /// <summary>
    /// 按名称查找子程序。
    /// </summary>
    /// <param name="name">子程序名称。</param>
    /// <param name="context">发起调用的运行上下文。</param>
    /// <returns>找到的子程序；未找到时为 null。</returns>
    SubProgram? TryResolve(string name, IRuntimeContext context);
}
