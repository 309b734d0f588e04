/*
 * Copies fields of an action info snapshot into the step's connected outputs.
 * WriteConnectedOutputs sets isSuccess to true when the step declares that output. It then writes
 * each connected snapshot output that ActionInfoOutputCatalog reports, taking the value from
 * ReadValue.
 */
namespace Quicker.ActionRuntime.Core.Codegen;

using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Abstractions.Operations.Info;

/// <summary>
/// 动作信息连接输出的生成代码辅助运行时。
/// </summary>
internal static class ActionInfoOutputRuntime
{
    public static void WriteConnectedOutputs(IRuntimeContext context, ActionStep step, ActionInfoSnapshot snapshot)
    {
        // The snapshot is checked first, so a null snapshot throws before any output, including
        // isSuccess, is written.
        ArgumentNullException.ThrowIfNull(snapshot);
        if (step.OutputParams.ContainsKey("isSuccess"))
        {
            StepParamReader.WriteOutput(context, step, "isSuccess", true);
        }

        foreach (var output in ActionInfoOutputCatalog.GetConnectedSnapshotOutputs(step))
        {
            StepParamReader.WriteOutput(context, step, output.Binding.StepOutputKey, ReadValue(snapshot, output.Binding));
        }
    }

    /// <summary>
    /// Maps the binding's property name to the snapshot property of the same name; any other name
    /// throws, so that output and every later one stay unwritten.
    /// </summary>
    private static object? ReadValue(ActionInfoSnapshot snapshot, ActionInfoOutputBinding binding)
        => binding.SnapshotProperty switch
        {
            nameof(ActionInfoSnapshot.Id) => snapshot.Id,
            nameof(ActionInfoSnapshot.Title) => snapshot.Title,
            nameof(ActionInfoSnapshot.Icon) => snapshot.Icon,
            nameof(ActionInfoSnapshot.Description) => snapshot.Description,
            nameof(ActionInfoSnapshot.DefinitionJson) => snapshot.DefinitionJson,
            _ => throw new InvalidOperationException($"Unknown action info property: {binding.SnapshotProperty}"),
        };
}
