using System;
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Abstractions.Operations.Info;

namespace Quicker.ActionRuntime.Core.Codegen;

internal static class SysInfoOutputRuntime
{
    public static void WriteConnectedOutputs(IRuntimeContext context, ActionStep step)
    {
        foreach (var connected in SysInfoOutputCatalog.GetConnectedOutputs(step))
        {
            var value = ReadValue(context, connected.Binding);
            StepParamReader.WriteOutput(context, step, connected.Binding.StepOutputKey, value);
        }
    }

    private static object ReadValue(IRuntimeContext context, SysInfoOutputBinding binding)
    {
        if (binding.Group == SysInfoApiGroup.SystemInfo)
        {
            return binding.ReaderMethod switch
            {
                nameof(ISystemInfoBackend.MachineName) => context.SystemInfo.MachineName(),
                nameof(ISystemInfoBackend.OsVersion) => context.SystemInfo.OsVersion(),
                nameof(ISystemInfoBackend.IsWin10) => context.SystemInfo.IsWin10(),
                nameof(ISystemInfoBackend.IsWin11) => context.SystemInfo.IsWin11(),
                nameof(ISystemInfoBackend.StartupSeconds) => context.SystemInfo.StartupSeconds(),
                nameof(ISystemInfoBackend.IsLocked) => context.SystemInfo.IsLocked(),
                nameof(ISystemInfoBackend.UserName) => context.SystemInfo.UserName(),
                nameof(ISystemInfoBackend.UserDomainName) => context.SystemInfo.UserDomainName(),
                nameof(ISystemInfoBackend.SysEnv) => context.SystemInfo.SysEnv(),
                nameof(ISystemInfoBackend.PrimaryScreenRes) => context.SystemInfo.PrimaryScreenRes(),
                nameof(ISystemInfoBackend.IsFullscreen) => context.SystemInfo.IsFullscreen(),
                nameof(ISystemInfoBackend.IsNetworkConnected) => context.SystemInfo.IsNetworkConnected(),
                nameof(ISystemInfoBackend.LanIp) => context.SystemInfo.LanIp(),
                nameof(ISystemInfoBackend.IsWinInDarkMode) => context.SystemInfo.IsWinInDarkMode(),
                _ => throw new InvalidOperationException("Unknown system info reader method: " + binding.ReaderMethod),
            };
        }

        return binding.ReaderMethod switch
        {
            nameof(IQuickerInfoBackend.IsAutoRun) => context.QuickerInfo.IsAutoRun(),
            nameof(IQuickerInfoBackend.QuickerVersion) => context.QuickerInfo.QuickerVersion(),
            nameof(IQuickerInfoBackend.QuickerStartupSeconds) => context.QuickerInfo.QuickerStartupSeconds(),
            nameof(IQuickerInfoBackend.ActionId) => context.QuickerInfo.ActionId(),
            nameof(IQuickerInfoBackend.ActionName) => context.QuickerInfo.ActionName(),
            nameof(IQuickerInfoBackend.SharedActionId) => context.QuickerInfo.SharedActionId(),
            nameof(IQuickerInfoBackend.SharedActionRevision) => context.QuickerInfo.SharedActionRevision(),
            nameof(IQuickerInfoBackend.ActionCount) => context.QuickerInfo.ActionCount(),
            nameof(IQuickerInfoBackend.IsDebugging) => context.QuickerInfo.IsDebugging(),
            nameof(IQuickerInfoBackend.Trigger) => context.QuickerInfo.Trigger(),
            nameof(IQuickerInfoBackend.TextParam) => context.QuickerInfo.TextParam(),
            nameof(IQuickerInfoBackend.IsPro) => context.QuickerInfo.IsPro(),
            nameof(IQuickerInfoBackend.UnionId) => context.QuickerInfo.UnionId(),
            nameof(IQuickerInfoBackend.HasBaiduAccount) => context.QuickerInfo.HasBaiduAccount(),
            nameof(IQuickerInfoBackend.QuickerThemeMode) => context.QuickerInfo.QuickerThemeMode(),
            nameof(IQuickerInfoBackend.IsPaused) => context.QuickerInfo.IsPaused(),
            nameof(IQuickerInfoBackend.ImageParam) => context.QuickerInfo.ImageParam(true),
            _ => throw new InvalidOperationException("Unknown quicker info reader method: " + binding.ReaderMethod),
        };
    }
}
