/*
 * Result of a regex extraction and the C# statements for a regex-extract step. EmitCodegenStatements
 * emits one ctx.Text.ExtractRegex call, built from the step's inputs, into a local __regexExtract,
 * then one assignment per connected output: isSuccess, matches, and match1 to match5. A matchN
 * output reads the group column of that name when the extraction filled one (all-match groups),
 * else slot N-1 of ScalarMatches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quicker.ActionRuntime.Abstractions.Compilation;
using Quicker.ActionRuntime.Abstractions.Models;
using static Quicker.ActionRuntime.Abstractions.Operations.Text.JsonExtractOutputCatalog;

namespace Quicker.ActionRuntime.Abstractions.Operations.Text;

/// <summary>
/// 正则提取结果。未匹配时 IsSuccess 为 false，其余字段为空值。
/// </summary>
public sealed class RegexExtractResult
{
    public bool IsSuccess { get; init; }

    /// <summary>
    /// 全部匹配值，或首个匹配的各分组值。
    /// </summary>
    public IList<string> Matches { get; init; } = new List<string>();

    /// <summary>
    /// match1 至 match5 的值，固定五项，不足时为空字符串。
    /// </summary>
    public IReadOnlyList<string> ScalarMatches { get; init; } = ["", "", "", "", ""];

    /// <summary>
    /// 按输出键（match1 至 match5）保存的每个匹配的分组值，只在提取全部匹配分组时填写。
    /// </summary>
    public Dictionary<string, IList<string>> GroupColumns { get; init; } = new(StringComparer.OrdinalIgnoreCase);
}

public static class RegexExtractOutputCatalog
{
    /// <summary>
    /// Slot i of RegexExtractResult.ScalarMatches feeds output key i.
    /// </summary>
    public static readonly IReadOnlyList<string> ScalarMatchOutputKeys = ["match1", "match2", "match3", "match4", "match5"];

    public static readonly IReadOnlyList<string> FixedOutputKeys = ["isSuccess", "matches"];

    /// <summary>
    /// getGroup "1" extracts the groups of the first match, "2" the groups of every match, an
    /// operation name (case ignored) that operation, anything else the match values; the choice is
    /// made at run time because getGroup may be a variable.
    /// </summary>
    public static IReadOnlyList<string> EmitCodegenStatements(ActionStep step)
    {
        ArgumentNullException.ThrowIfNull(step);

        const string op = "Quicker.ActionRuntime.Abstractions.Operations.Text.RegexExtractOperation";
        var getGroup = EmitStepInputExpression(step, "getGroup");
        var statements = new List<string>
        {
            $"var __regexExtract = ctx.Text.ExtractRegex(Convert.ToString({EmitStepInputExpression(step, "data")}) ?? \"\", " +
            $"new Quicker.ActionRuntime.Abstractions.Operations.Text.RegexExtractOptions {{ " +
            $"Pattern = Convert.ToString({EmitStepInputExpression(step, "pattern")}) ?? \"\", " +
            $"Operation = Convert.ToString({getGroup}) switch {{ \"1\" => {op}.FirstMatchGroups, \"2\" => {op}.AllMatchGroups, " +
            $"var __regexGetGroup => System.Enum.TryParse<{op}>(__regexGetGroup, true, out var __regexOperation) ? __regexOperation : {op}.MatchValues }}, " +
            $"IgnoreCase = {EmitStepInputBoolean(step, "ignoreCase")}, " +
            $"SingleLine = {EmitStepInputBoolean(step, "singleLine")}, " +
            $"MultiLine = {EmitStepInputBoolean(step, "multiLine")}, " +
            $"RightToLeft = {EmitStepInputBoolean(step, "rightToLeft")} }});",
        };

        AddAssignment(statements, step, "isSuccess", "__regexExtract.IsSuccess");
        AddAssignment(statements, step, "matches", "__regexExtract.Matches");
        foreach (var (outputKey, index) in ScalarMatchOutputKeys.Select((key, index) => (key, index)))
        {
            var key = CsStringLiteral(outputKey);
            AddAssignment(
                statements,
                step,
                outputKey,
                $"(__regexExtract.GroupColumns.ContainsKey({key}) ? (object)__regexExtract.GroupColumns[{key}] : __regexExtract.ScalarMatches[{index}])");
        }

        return statements;
    }

    /// <summary>
    /// Adds nothing when the output is missing or mapped to a blank variable key.
    /// </summary>
    private static void AddAssignment(List<string> statements, ActionStep step, string outputKey, string valueExpression)
    {
        if (step.OutputParams.TryGetValue(outputKey, out var varKey) && !string.IsNullOrWhiteSpace(varKey))
        {
            statements.Add(VarAssignmentCodegen.Emit(varKey, valueExpression));
        }
    }
}
