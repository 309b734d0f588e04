/*
 * Fills a step's connected system-info outputs at run time.
 * SysInfoOutputCatalog.GetConnectedOutputs picks which outputs of the step to handle. For each
 * one, ReadValue maps the binding's ReaderMethod name to a call on context.SystemInfo or
 * context.QuickerInfo. StepParamReader.WriteOutput then stores the result under the binding's
 * StepOutputKey. Values are read lazily, one reader call per connected output, in the order the
 * catalog yields them.
 */
using System;
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Abstractions.Operations.Info;

namespace Quicker.ActionRuntime.Core.Codegen;

internal static class SysInfoOutputRuntime
{
    /// <summary>
    /// Does nothing when no outputs are connected. An unknown reader name throws partway through
    /// the loop, and outputs written before it stay written.
    /// </summary>
    public static void WriteConnectedOutputs(IRuntimeContext context, ActionStep step)
    {
        foreach (var connected in SysInfoOutputCatalog.GetConnectedOutputs(step))
        {
            var value = ReadValue(context, connected.Binding);
            StepParamReader.WriteOutput(context, step, connected.Binding.StepOutputKey, value);
        }
    }

    /// <summary>
    /// Group picks the reader interface: only SysInfoApiGroup.System goes to context.SystemInfo,
    /// and every other group falls through to context.QuickerInfo. Names are matched with nameof
    /// against the interface members, so the string comparison is exact and case-sensitive.
    /// Value-type results are boxed into the returned object.
    /// </summary>
    private static object ReadValue(IRuntimeContext context, SysInfoOutputBinding binding)
    {
        if (binding.Group == SysInfoApiGroup.System)
        {
            // A method added to ISystemInfoReader needs an arm here. Without it, a binding naming
            // that method throws InvalidOperationException carrying the name.
            return binding.ReaderMethod switch
            {
                nameof(ISystemInfoReader.MachineName) => context.SystemInfo.MachineName(),
                nameof(ISystemInfoReader.OsVersion) => context.SystemInfo.OsVersion(),
                nameof(ISystemInfoReader.IsWin10) => context.SystemInfo.IsWin10(),
                nameof(ISystemInfoReader.IsWin11) => context.SystemInfo.IsWin11(),
                nameof(ISystemInfoReader.StartupSeconds) => context.SystemInfo.StartupSeconds(),
                nameof(ISystemInfoReader.IsLocked) => context.SystemInfo.IsLocked(),
                nameof(ISystemInfoReader.UserName) => context.SystemInfo.UserName(),
                nameof(ISystemInfoReader.UserDomainName) => context.SystemInfo.UserDomainName(),
                nameof(ISystemInfoReader.SysEnv) => context.SystemInfo.SysEnv(),
                nameof(ISystemInfoReader.PrimaryScreenRes) => context.SystemInfo.PrimaryScreenRes(),
                nameof(ISystemInfoReader.IsFullscreen) => context.SystemInfo.IsFullscreen(),
                nameof(ISystemInfoReader.IsNetworkConnected) => context.SystemInfo.IsNetworkConnected(),
                nameof(ISystemInfoReader.LanIp) => context.SystemInfo.LanIp(),
                nameof(ISystemInfoReader.IsWinInDarkMode) => context.SystemInfo.IsWinInDarkMode(),
                _ => throw new InvalidOperationException("Unknown system info reader method: " + binding.ReaderMethod),
            };
        }

        // ImageParam is the only reader here that takes an argument, and it is always called with
        // true. An unmatched name throws, as in the System branch.
        return binding.ReaderMethod switch
        {
            nameof(IQuickerInfoReader.IsAutoRun) => context.QuickerInfo.IsAutoRun(),
            nameof(IQuickerInfoReader.QuickerVersion) => context.QuickerInfo.QuickerVersion(),
            nameof(IQuickerInfoReader.QuickerStartupSeconds) => context.QuickerInfo.QuickerStartupSeconds(),
            nameof(IQuickerInfoReader.ActionId) => context.QuickerInfo.ActionId(),
            nameof(IQuickerInfoReader.ActionName) => context.QuickerInfo.ActionName(),
            nameof(IQuickerInfoReader.SharedActionId) => context.QuickerInfo.SharedActionId(),
            nameof(IQuickerInfoReader.SharedActionRevision) => context.QuickerInfo.SharedActionRevision(),
            nameof(IQuickerInfoReader.ActionCount) => context.QuickerInfo.ActionCount(),
            nameof(IQuickerInfoReader.IsDebugging) => context.QuickerInfo.IsDebugging(),
            nameof(IQuickerInfoReader.Trigger) => context.QuickerInfo.Trigger(),
            nameof(IQuickerInfoReader.TextParam) => context.QuickerInfo.TextParam(),
            nameof(IQuickerInfoReader.IsPro) => context.QuickerInfo.IsPro(),
            nameof(IQuickerInfoReader.UnionId) => context.QuickerInfo.UnionId(),
            nameof(IQuickerInfoReader.HasBaiduAccount) => context.QuickerInfo.HasBaiduAccount(),
            nameof(IQuickerInfoReader.QuickerThemeMode) => context.QuickerInfo.QuickerThemeMode(),
            nameof(IQuickerInfoReader.IsPaused) => context.QuickerInfo.IsPaused(),
            nameof(IQuickerInfoReader.ImageParam) => context.QuickerInfo.ImageParam(true),
            _ => throw new InvalidOperationException("Unknown quicker info reader method: " + binding.ReaderMethod),
        };
    }
}
