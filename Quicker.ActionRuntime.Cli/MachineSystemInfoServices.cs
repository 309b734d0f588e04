/*
 * System info the console program registers for `run`: it answers from this machine what .NET reads
 * portably and stays neutral (false, empty) where only a Windows desktop can answer.
 */
using System.Collections;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Quicker.ActionRuntime.Abstractions.Operations.Info;

namespace Quicker.ActionRuntime.Cli;

internal sealed class MachineSystemInfoServices : ISystemInfoServices
{
    public string GetMachineName() => Environment.MachineName;

    public string GetOsVersion() => Environment.OSVersion.VersionString;

    public bool IsWin10() => false;

    public bool IsWin11() => false;

    public double GetStartupSeconds() => Environment.TickCount64 / 1000.0;

    public bool IsLocked() => false;

    public string GetUserName() => Environment.UserName;

    public string GetUserDomainName() => Environment.UserDomainName;

    public IReadOnlyDictionary<string, object?> GetSysEnv()
    {
        var env = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        foreach (DictionaryEntry entry in Environment.GetEnvironmentVariables())
        {
            env[(string)entry.Key] = entry.Value;
        }

        return env;
    }

    public string GetPrimaryScreenRes() => string.Empty;

    public bool IsFullscreen() => false;

    public bool IsNetworkConnected() => NetworkInterface.GetIsNetworkAvailable();

    /// <summary>The first IPv4 address of an interface that is up and not the loopback; empty when there is none.</summary>
    public string GetLanIp() => NetworkInterface.GetAllNetworkInterfaces()
        .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
        .SelectMany(n => n.GetIPProperties().UnicastAddresses)
        .FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork)?.Address.ToString() ?? string.Empty;

    public bool IsWinInDarkMode() => false;
}
