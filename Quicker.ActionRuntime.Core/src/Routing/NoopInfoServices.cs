/*
 * Info services RuntimeContext falls back to when RuntimeServices holds none. They touch no host:
 * text answers are empty, flags false and numbers zero, except for the facts the runtime context
 * itself holds (action id and title, debugging flag, input parameter). The current action is the
 * context's when it has an id or a title; no action is found by id, so that lookup returns null
 * and sys:getActionInfo fails with InvalidParameter.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Operations.Info;

namespace Quicker.ActionRuntime.Core.Routing;

/// <summary>
/// 未注册宿主时的系统信息服务：返回中性值。
/// </summary>
public sealed class NoopSystemInfoServices : ISystemInfoServices
{
    public static NoopSystemInfoServices Instance { get; } = new();

    public string GetMachineName() => string.Empty;

    public string GetOsVersion() => string.Empty;

    public bool IsWin10() => false;

    public bool IsWin11() => false;

    public double GetStartupSeconds() => 0;

    public bool IsLocked() => false;

    public string GetUserName() => string.Empty;

    public string GetUserDomainName() => string.Empty;

    public IReadOnlyDictionary<string, object?> GetSysEnv() => new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);

    public string GetPrimaryScreenRes() => string.Empty;

    public bool IsFullscreen() => false;

    public bool IsNetworkConnected() => false;

    public string GetLanIp() => string.Empty;

    public bool IsWinInDarkMode() => false;
}

/// <summary>
/// 未注册宿主时的 Quicker 信息服务：上下文已知的值取自上下文，其余返回中性值。
/// </summary>
public sealed class NoopQuickerInfoServices : IQuickerInfoServices
{
    public static NoopQuickerInfoServices Instance { get; } = new();

    public bool IsAutoRun() => false;

    public int GetQuickerVersion() => 0;

    public double GetQuickerStartupSeconds() => 0;

    public string GetActionId(IRuntimeContext context) => context.ActionId ?? string.Empty;

    public string GetActionName(IRuntimeContext context) => context.ActionTitle ?? string.Empty;

    public string GetSharedActionId(IRuntimeContext context) => string.Empty;

    public int GetSharedActionRevision(IRuntimeContext context) => 0;

    public int GetActionCount(IRuntimeContext context) => 0;

    public bool IsDebugging(IRuntimeContext context) => context.IsDebugging;

    public string GetTrigger(IRuntimeContext context) => string.Empty;

    public string GetTextParam(IRuntimeContext context) => context.InputParam ?? string.Empty;

    public object? GetImageParam(IRuntimeContext context, bool markUsed) => null;

    public bool IsPro() => false;

    public string GetUnionId() => string.Empty;

    public bool HasBaiduAccount() => false;

    public string GetQuickerThemeMode() => string.Empty;

    public bool IsPaused() => false;
}

/// <summary>
/// 未注册宿主时的动作信息服务：当前动作取自上下文，按 ID 找不到任何动作。
/// </summary>
public sealed class NoopActionInfoServices : IActionInfoServices
{
    public static NoopActionInfoServices Instance { get; } = new();

    public ActionInfoSnapshot TryGetCurrent(IRuntimeContext context) =>
        string.IsNullOrEmpty(context.ActionId) && string.IsNullOrEmpty(context.ActionTitle) ? null : new() { Id = context.ActionId, Title = context.ActionTitle };

    public ActionInfoSnapshot TryGetById(string actionId, bool includeDefinitionJson) => null;
}
