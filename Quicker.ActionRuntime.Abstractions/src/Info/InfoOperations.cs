/*
 * Pairs action-facing reader interfaces with service interfaces for system, Quicker and action
 * info. Method names line up across each pair; the services add a Get prefix in places and take an
 * IRuntimeContext on the action-related calls.
 */
namespace Quicker.ActionRuntime.Abstractions.Operations.Info;

/// <summary>
/// Two groups whose names mirror ISystemInfoReader and IQuickerInfoReader.
/// </summary>
public enum SysInfoApiGroup
{
    System,
    Quicker
}

public interface ISystemInfoReader
{
    string MachineName();
    string OsVersion();
    bool IsWin10();
    bool IsWin11();
    double StartupSeconds();
    bool IsLocked();
    string UserName();
    string UserDomainName();
    IReadOnlyDictionary<string, object?> SysEnv();
    string PrimaryScreenRes();
    bool IsFullscreen();
    bool IsNetworkConnected();
    string LanIp();
    bool IsWinInDarkMode();
}

/// <summary>
/// Takes no context, unlike IQuickerInfoServices, so an implementation built on those services has
/// to supply one for the action-related calls.
/// </summary>
public interface IQuickerInfoReader
{
    bool IsAutoRun();
    int QuickerVersion();
    double QuickerStartupSeconds();
    string ActionId();
    string ActionName();
    string SharedActionId();
    int SharedActionRevision();
    int ActionCount();
    bool IsDebugging();
    string Trigger();
    string TextParam();
    object? ImageParam(bool markUsed);
    bool IsPro();
    string UnionId();
    bool HasBaiduAccount();
    string QuickerThemeMode();
    bool IsPaused();
}

public interface IActionInfoReader
{
    ActionInfoSnapshot Current();
    ActionInfoSnapshot ById(string actionId, bool includeDefinitionJson = false);
}

public interface ISystemInfoServices
{
    string GetMachineName();
    string GetOsVersion();
    bool IsWin10();
    bool IsWin11();
    double GetStartupSeconds();
    bool IsLocked();
    string GetUserName();
    string GetUserDomainName();
    IReadOnlyDictionary<string, object?> GetSysEnv();
    string GetPrimaryScreenRes();
    bool IsFullscreen();
    bool IsNetworkConnected();
    string GetLanIp();
    bool IsWinInDarkMode();
}

/// <summary>
/// IsAutoRun, the version queries, IsPro, GetUnionId, HasBaiduAccount, the theme query and IsPaused
/// take no context.
/// </summary>
public interface IQuickerInfoServices
{
    bool IsAutoRun();
    int GetQuickerVersion();
    double GetQuickerStartupSeconds();
    string GetActionId(IRuntimeContext context);
    string GetActionName(IRuntimeContext context);
    string GetSharedActionId(IRuntimeContext context);
    int GetSharedActionRevision(IRuntimeContext context);
    int GetActionCount(IRuntimeContext context);
    bool IsDebugging(IRuntimeContext context);
    string GetTrigger(IRuntimeContext context);
    string GetTextParam(IRuntimeContext context);
    object? GetImageParam(IRuntimeContext context, bool markUsed);
    bool IsPro();
    string GetUnionId();
    bool HasBaiduAccount();
    string GetQuickerThemeMode();
    bool IsPaused();
}

/// <summary>
/// TryGetCurrent takes the context that Current lacks. TryGetById, unlike ById, has no default for
/// includeDefinitionJson, so callers must pass it.
/// </summary>
public interface IActionInfoServices
{
    ActionInfoSnapshot TryGetCurrent(IRuntimeContext context);
    ActionInfoSnapshot TryGetById(string actionId, bool includeDefinitionJson);
}
