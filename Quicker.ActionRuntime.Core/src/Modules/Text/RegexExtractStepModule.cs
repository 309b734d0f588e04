/*
 * Matches the "pattern" input against the "data" text through the context's text reader and
 * writes the connected outputs (isSuccess, matches, match1 to match5) through
 * RegexExtractOutputRuntime. "getGroup" chooses what is extracted: 0 the match values, 1 the groups
 * of the first match, 2 the groups of every match. No match is not a failure: isSuccess is then
 * false. An empty or bad pattern fails the step.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Abstractions.Operations.Text;
using Quicker.ActionRuntime.Core.Codegen;

namespace Quicker.ActionRuntime.Core.Modules.Text;

/// <summary>
/// 正则提取：通过 RegexExtractOutputRuntime 写入已连接的输出。
/// </summary>
public sealed class RegexExtractStepModule : IStepModule
{
    public const string StepKey = "sys:regexExtract";

    public string StepRunnerKey => StepKey;

    public StepResult Execute(ActionStep step, IRuntimeContext context)
    {
        RegexExtractResult result;
        try
        {
            result = context.Text.ExtractRegex(StepParamReader.ReadInputString(context, step, "data") ?? string.Empty, new RegexExtractOptions
            {
                Pattern = StepParamReader.ReadInputString(context, step, "pattern") ?? string.Empty,
                Operation = ParseOperation(StepParamReader.ReadInputString(context, step, "getGroup")),
                IgnoreCase = StepParamReader.ReadInputBoolean(context, step, "ignoreCase"),
                SingleLine = StepParamReader.ReadInputBoolean(context, step, "singleLine"),
                MultiLine = StepParamReader.ReadInputBoolean(context, step, "multiLine"),
                RightToLeft = StepParamReader.ReadInputBoolean(context, step, "rightToLeft")
            });
        }
        catch (Exception ex) when (ex is ArgumentException or InvalidOperationException or System.Text.RegularExpressions.RegexMatchTimeoutException)
        {
            return StepResult.Failed("正则提取失败：" + ex.Message);
        }

        // isSuccess comes from the result, so it is false when nothing matched.
        RegexExtractOutputRuntime.WriteConnectedOutputs(context, step, result);
        return StepResult.Success;
    }

    private static RegexExtractOperation ParseOperation(string? getGroup) => getGroup switch
    {
        "1" => RegexExtractOperation.FirstMatchGroups,
        "2" => RegexExtractOperation.AllMatchGroups,
        _ => Enum.TryParse<RegexExtractOperation>(getGroup, true, out var operation) ? operation : RegexExtractOperation.MatchValues
    };
}
