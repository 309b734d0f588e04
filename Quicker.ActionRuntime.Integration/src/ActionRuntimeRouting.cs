using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Scripting;

namespace Quicker.ActionRuntime.Integration;

/// <summary>
/// 提供 ActionRuntime 与外部宿主的步骤键路由判断能力。
/// </summary>
/// <remarks>
/// Quicker 主项目或任何使用此库的外部程序可通过此类来判断某个步骤键是否应由 ActionRuntime 处理，
/// 从而实现按步骤路由混合执行模式（部分步骤走 Quicker 传统路径，部分走 ActionRuntime）。
/// </remarks>
public sealed class ActionRuntimeRouting
{
    private readonly HashSet<string> _handledKeys;

    /// <summary>
    /// 初始化路由判断器，使用指定的运行时注册键集合。
    /// </summary>
    /// <param name="registeredStepKeys">ActionRuntime 中已注册的步骤键集合。</param>
    public ActionRuntimeRouting(IEnumerable<string> registeredStepKeys)
    {
        ArgumentNullException.ThrowIfNull(registeredStepKeys);
        _handledKeys = new HashSet<string>(registeredStepKeys, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// 初始化路由判断器，使用运行时的全部已注册键。
    /// </summary>
    /// <param name="runtime">要读取注册键的 ActionRuntime 实例。</param>
    public ActionRuntimeRouting(IActionRuntime runtime)
        : this(runtime.RegisteredStepKeys)
    {
    }

    /// <summary>
    /// 返回路由层登记的全部步骤键。
    /// </summary>
    public IReadOnlyCollection<string> HandledStepKeys => _handledKeys;

    /// <summary>
    /// 判断指定步骤键是否由 ActionRuntime 处理。
    /// </summary>
    /// <param name="stepRunnerKey">要判断的步骤键（如 "sys:strReplace"）。</param>
    /// <returns>如果该键已在 ActionRuntime 中注册则返回 true，否则返回 false。</returns>
    public bool IsHandledByActionRuntime(string stepRunnerKey)
    {
        return !string.IsNullOrWhiteSpace(stepRunnerKey) && _handledKeys.Contains(stepRunnerKey);
    }

    /// <summary>
    /// 返回给定步骤键集合中由 ActionRuntime 不支持的子集。
    /// </summary>
    /// <param name="stepRunnerKeys">待判断的步骤键集合（如动作包中使用的全部步骤键）。</param>
    /// <returns>不被 ActionRuntime 处理的步骤键列表（去重、忽略大小写）。</returns>
    public IReadOnlyList<string> GetUnhandledKeys(IEnumerable<string> stepRunnerKeys)
    {
        return stepRunnerKeys
            .Where(key => !string.IsNullOrWhiteSpace(key) && !_handledKeys.Contains(key))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(key => key, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// 创建默认的 ActionRuntime 路由判断器，使用已支持的步骤键集合。
    /// </summary>
    /// <returns>默认路由判断器实例。</returns>
    public static ActionRuntimeRouting CreateDefault()
    {
        return new ActionRuntimeRouting(ActionRuntimeBootstrap.CreateScriptingRuntime());
    }
}
