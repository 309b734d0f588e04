/*
 * Output bindings of the info steps. SysInfoOutputBinding is one row of SysInfoOutputCatalog.All.
 * ActionInfoOutputCatalog maps the get-action-info step's output keys to ActionInfoSnapshot
 * properties: GetConnectedSnapshotOutputs filters the fixed table by the step's output map, and
 * EmitCodegenStatements turns each connected output into an assignment that reads the property from
 * the snapshot local the emitter declared.
 */
namespace Quicker.ActionRuntime.Abstractions.Operations.Info;

using System.Collections.Generic;
using Quicker.ActionRuntime.Abstractions.Compilation;
using Quicker.ActionRuntime.Abstractions.Models;

/// <summary>
/// One system-info output: which reader (Group) and method feed the step output key. CallArguments
/// is raw C# argument text, or null for a call without arguments.
/// </summary>
public sealed class SysInfoOutputBinding
{
    public required string StepOutputKey { get; init; }

    public required SysInfoApiGroup Group { get; init; }

    public required string ReaderMethod { get; init; }

    public string? CallArguments { get; init; }
}

/// <summary>
/// 动作信息快照。
/// </summary>
public sealed class ActionInfoSnapshot
{
    public string? Id { get; init; }

    public string? Title { get; init; }

    public string? Icon { get; init; }

    public string? Description { get; init; }

    /// <summary>
    /// 动作定义 JSON，只在按 ID 获取且要求包含定义时填写。
    /// </summary>
    public string? DefinitionJson { get; init; }
}

public sealed class ActionInfoOutputBinding
{
    public required string StepOutputKey { get; init; }

    /// <summary>
    /// A property name of ActionInfoSnapshot, spliced into generated code as plain text.
    /// </summary>
    public required string SnapshotProperty { get; init; }
}

public readonly struct ActionInfoConnectedOutput(ActionInfoOutputBinding binding, string varKey)
{
    public ActionInfoOutputBinding Binding { get; } = binding;

    public string VarKey { get; } = varKey;
}

public static class ActionInfoOutputCatalog
{
    /// <summary>
    /// isSuccess is not a snapshot property; the step writes it as true once it has a snapshot.
    /// </summary>
    public static IReadOnlyList<ActionInfoOutputBinding> All { get; } =
    [
        Bind("actionId", nameof(ActionInfoSnapshot.Id)),
        Bind("actionTitle", nameof(ActionInfoSnapshot.Title)),
        Bind("actionIcon", nameof(ActionInfoSnapshot.Icon)),
        Bind("actionDescription", nameof(ActionInfoSnapshot.Description)),
        Bind("actionDefinitionJson", nameof(ActionInfoSnapshot.DefinitionJson)),
    ];

    /// <summary>
    /// Yields, in table order, only the outputs mapped to a non-blank variable key.
    /// </summary>
    public static IEnumerable<ActionInfoConnectedOutput> GetConnectedSnapshotOutputs(ActionStep step)
    {
        ArgumentNullException.ThrowIfNull(step);

        foreach (var binding in All)
        {
            if (step.OutputParams.TryGetValue(binding.StepOutputKey, out var varKey)
                && !string.IsNullOrWhiteSpace(varKey))
            {
                yield return new ActionInfoConnectedOutput(binding, varKey);
            }
        }
    }

    /// <summary>
    /// resultVariable names the local holding the snapshot. A null snapshot fails the step, as the
    /// step module does; then isSuccess is set to true and each connected property copied.
    /// </summary>
    public static IReadOnlyList<string> EmitCodegenStatements(ActionStep step, string resultVariable = "actionInfo")
    {
        ArgumentNullException.ThrowIfNull(step);

        var statements = new List<string>
        {
            $"if ({resultVariable} == null) throw new System.InvalidOperationException(\"未能获取动作信息。\");",
        };

        if (step.OutputParams.TryGetValue("isSuccess", out var isSuccessKey) && !string.IsNullOrWhiteSpace(isSuccessKey))
        {
            statements.Add(VarAssignmentCodegen.Emit(isSuccessKey, "true"));
        }

        foreach (var output in GetConnectedSnapshotOutputs(step))
        {
            statements.Add(VarAssignmentCodegen.Emit(output.VarKey, $"{resultVariable}.{output.Binding.SnapshotProperty}"));
        }

        return statements;
    }

    private static ActionInfoOutputBinding Bind(string stepOutputKey, string snapshotProperty) => new()
    {
        StepOutputKey = stepOutputKey,
        SnapshotProperty = snapshotProperty,
    };
}
