/*
 * Exposes machine, OS, user, display and network facts through ISystemInfoReader. Each method
 * calls the matching ISystemInfoServices member with no arguments and returns its value unchanged.
 */
using Quicker.ActionRuntime.Abstractions.Operations.Info;

namespace Quicker.ActionRuntime.Core;

internal sealed class SystemInfoReader : ISystemInfoReader
{
    private readonly ISystemInfoServices services;

    public SystemInfoReader(ISystemInfoServices services)
    {
        this.services = services;
    }

    public string MachineName() => services.GetMachineName();

    public string OsVersion() => services.GetOsVersion();

    public bool IsWin10() => services.IsWin10();

    public bool IsWin11() => services.IsWin11();

    public double StartupSeconds() => services.GetStartupSeconds();

    public bool IsLocked() => services.IsLocked();

    public string UserName() => services.GetUserName();

    public string UserDomainName() => services.GetUserDomainName();

    /// <summary>
    /// The services' dictionary is returned as it is, typed as read-only to callers.
    /// </summary>
    public IReadOnlyDictionary<string, object> SysEnv() => services.GetSysEnv();

    public string PrimaryScreenRes() => services.GetPrimaryScreenRes();

    public bool IsFullscreen() => services.IsFullscreen();

    public bool IsNetworkConnected() => services.IsNetworkConnected();

    public string LanIp() => services.GetLanIp();

    public bool IsWinInDarkMode() => services.IsWinInDarkMode();
}
