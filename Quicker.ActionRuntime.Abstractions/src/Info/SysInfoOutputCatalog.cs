/*
 * Maps the system-info step's output keys to reader methods on one of two context readers, and
 * turns each output the step has wired to a variable into one C# assignment statement. A caller
 * first filters the fixed binding table through GetConnectedOutputs for a given step, then passes
 * each result to EmitSetVarStatement. The table order decides the order of the emitted statements.
 * The table is built once by a static initializer and shared by every call.
 */
namespace Quicker.ActionRuntime.Abstractions.Operations.Info;

using System.Collections.Generic;
using Quicker.ActionRuntime.Abstractions.Compilation;
using Quicker.ActionRuntime.Abstractions.Models;

/// <summary>
/// Stateless: all data lives in the All table, and every method is a pure transform of a step or
/// binding into values or code text.
/// </summary>
public static class SysInfoOutputCatalog
{
    /// <summary>
    /// Each row pairs a step output key with a reader group and a method name. The names do not
    /// always match the key: runnedSeconds reads QuickerStartupSeconds. Only imageParam carries
    /// call arguments.
    /// </summary>
    public static IReadOnlyList<SysInfoOutputBinding> All { get; } =
    [
        Bind("MachineName", SysInfoApiGroup.System, "MachineName"),
        Bind("OsVersion", SysInfoApiGroup.System, "OsVersion"),
        Bind("isWin10", SysInfoApiGroup.System, "IsWin10"),
        Bind("isWin11", SysInfoApiGroup.System, "IsWin11"),
        Bind("startupSeconds", SysInfoApiGroup.System, "StartupSeconds"),
        Bind("isLocked", SysInfoApiGroup.System, "IsLocked"),
        Bind("userName", SysInfoApiGroup.System, "UserName"),
        Bind("userDomainName", SysInfoApiGroup.System, "UserDomainName"),
        Bind("sysEnv", SysInfoApiGroup.System, "SysEnv"),
        Bind("primaryScreenRes", SysInfoApiGroup.System, "PrimaryScreenRes"),
        Bind("isFullscreen", SysInfoApiGroup.System, "IsFullscreen"),
        Bind("isNetworkConnected", SysInfoApiGroup.System, "IsNetworkConnected"),
        Bind("lanIp", SysInfoApiGroup.System, "LanIp"),
        Bind("isWinInDarkMode", SysInfoApiGroup.System, "IsWinInDarkMode"),

        Bind("isAutoRun", SysInfoApiGroup.Quicker, "IsAutoRun"),
        Bind("quickerVersion", SysInfoApiGroup.Quicker, "QuickerVersion"),
        Bind("runnedSeconds", SysInfoApiGroup.Quicker, "QuickerStartupSeconds"),
        Bind("actionId", SysInfoApiGroup.Quicker, "ActionId"),
        Bind("actionName", SysInfoApiGroup.Quicker, "ActionName"),
        Bind("sharedActionId", SysInfoApiGroup.Quicker, "SharedActionId"),
        Bind("sharedActionRevision", SysInfoApiGroup.Quicker, "SharedActionRevision"),
        Bind("actionCount", SysInfoApiGroup.Quicker, "ActionCount"),
        Bind("isDebugging", SysInfoApiGroup.Quicker, "IsDebugging"),
        Bind("trigger", SysInfoApiGroup.Quicker, "Trigger"),
        Bind("textParam", SysInfoApiGroup.Quicker, "TextParam"),
        Bind("isPro", SysInfoApiGroup.Quicker, "IsPro"),
        Bind("unionId", SysInfoApiGroup.Quicker, "UnionId"),
        Bind("hasBaiduAccount", SysInfoApiGroup.Quicker, "HasBaiduAccount"),
        Bind("quickerThemeMode", SysInfoApiGroup.Quicker, "QuickerThemeMode"),
        Bind("isPaused", SysInfoApiGroup.Quicker, "IsPaused"),
        Bind("imageParam", SysInfoApiGroup.Quicker, "ImageParam", "markUsed: true"),
    ];

    /// <summary>
    /// Lazy and in table order. An output counts as connected only if the step maps its key to a
    /// non-blank variable key. A key mapped to an empty or all-space string is skipped, and so is
    /// an output key that has no row in the table.
    /// </summary>
    public static IEnumerable<SysInfoConnectedOutput> GetConnectedOutputs(ActionStep step)
    {
        // Because the method is an iterator, this check throws on the first enumeration, not at
        // the call itself.
        ArgumentNullException.ThrowIfNull(step);

        foreach (var binding in All)
        {
            if (step.OutputParams.TryGetValue(binding.StepOutputKey, out var varKey)
                && !string.IsNullOrWhiteSpace(varKey))
            {
                yield return new SysInfoConnectedOutput(binding, varKey);
            }
        }
    }

    /// <summary>
    /// Example: isWin10 wired to variable w yields the assignment VarAssignmentCodegen builds for w
    /// from ctx.SystemInfo.IsWin10(). imageParam yields ctx.QuickerInfo.ImageParam(markUsed: true).
    /// </summary>
    public static string EmitSetVarStatement(SysInfoConnectedOutput output)
    {
        // Any group other than System reads from QuickerInfo, so a new group value added to the
        // table would also land there.
        var receiver = output.Binding.Group == SysInfoApiGroup.System
            ? "ctx.SystemInfo"
            : "ctx.QuickerInfo";
        // CallArguments is pasted in as raw C# argument text, not quoted, so it must already be a
        // valid argument list. Null and empty both give an empty call.
        var call = string.IsNullOrEmpty(output.Binding.CallArguments)
            ? $"{receiver}.{output.Binding.ReaderMethod}()"
            : $"{receiver}.{output.Binding.ReaderMethod}({output.Binding.CallArguments})";
        return VarAssignmentCodegen.Emit(output.VarKey, call);
    }

    /// <summary>
    /// Keeps the table rows short. callArguments defaults to null, which EmitSetVarStatement treats
    /// as a call with no arguments.
    /// </summary>
    private static SysInfoOutputBinding Bind(
        string stepOutputKey,
        SysInfoApiGroup group,
        string readerMethod,
        string? callArguments = null) => new()
        {
            StepOutputKey = stepOutputKey,
            Group = group,
            ReaderMethod = readerMethod,
            CallArguments = callArguments,
        };

    private static string CsStringLiteral(string value)
    {
        return "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
    }
}

/// <summary>
/// Pairs a binding with the variable key it feeds. When produced by GetConnectedOutputs, VarKey is
/// never blank.
/// </summary>
public readonly struct SysInfoConnectedOutput(SysInfoOutputBinding binding, string varKey)
{
    public SysInfoOutputBinding Binding { get; } = binding;

    public string VarKey { get; } = varKey;
}
