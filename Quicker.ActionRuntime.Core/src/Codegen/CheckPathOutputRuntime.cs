/*
 * Writes the fields of a path check result into whichever of the step's outputs are connected.
 * CheckPathOutputCatalog supplies the connected outputs. For each one, ReadValue picks the result
 * property that the binding names, and StepParamReader.WriteOutput stores it under the binding's
 * output key. Unlike the action info helper, this one sets no isSuccess output.
 */
namespace Quicker.ActionRuntime.Core.Codegen;

using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Abstractions.Operations.File;

/// <summary>
/// 检查路径连接输出的生成代码辅助运行时方法。
/// </summary>
internal static class CheckPathOutputRuntime
{
    public static void WriteConnectedOutputs(IRuntimeContext context, ActionStep step, PathCheckResult result)
    {
        foreach (var output in CheckPathOutputCatalog.GetConnectedOutputs(step))
        {
            StepParamReader.WriteOutput(context, step, output.Binding.StepOutputKey, ReadValue(result, output.Binding));
        }
    }

    /// <summary>
    /// Matching is an exact, case-sensitive comparison with one of the eleven PathCheckResult
    /// property names. A binding naming anything else throws InvalidOperationException in the
    /// middle of writing, so outputs earlier in the catalog's order are already written.
    /// </summary>
    private static object? ReadValue(PathCheckResult result, CheckPathOutputBinding binding)
        => binding.ResultProperty switch
        {
            nameof(PathCheckResult.Exists) => result.Exists,
            nameof(PathCheckResult.IsFile) => result.IsFile,
            nameof(PathCheckResult.IsFolder) => result.IsFolder,
            nameof(PathCheckResult.FileLength) => result.FileLength,
            nameof(PathCheckResult.CreateTime) => result.CreateTime,
            nameof(PathCheckResult.EditTime) => result.EditTime,
            nameof(PathCheckResult.IsReadonly) => result.IsReadonly,
            nameof(PathCheckResult.IsHidden) => result.IsHidden,
            nameof(PathCheckResult.IsSystem) => result.IsSystem,
            nameof(PathCheckResult.FileCount) => result.FileCount,
            nameof(PathCheckResult.TotalLength) => result.TotalLength,
            _ => throw new InvalidOperationException($"Unknown path check property: {binding.ResultProperty}"),
        };
}
