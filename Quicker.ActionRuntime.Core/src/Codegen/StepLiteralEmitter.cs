/*
 * Builds C# source text for an object initializer that recreates an ActionStep's input and output
 * parameter dictionaries, so generated code can embed the step's bindings as a literal. Each
 * dictionary's entries are sorted case-insensitively by key, rendered as "[key] = value" indexer
 * initializers and joined with commas. Every string in the output goes through
 * StepCodegenHelper.CsStringLiteral, and the emitted dictionaries compare keys with
 * OrdinalIgnoreCase.
 */
using System;
using System.Linq;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Core.Codegen;

internal static class StepLiteralEmitter
{
    public static string EmitStepBindingLiteral(ActionStep step)
    {
        var builder = new System.Text.StringBuilder();
        // The result has the shape "new ...ActionStep{ InputParams = new Dictionary<...>(...){
        // entries }, OutputParams = new Dictionary<...>(...){ entries } }".
        builder.Append("new global::Quicker.ActionRuntime.Abstractions.Models.ActionStep");
        builder.Append("{ InputParams = new System.Collections.Generic.Dictionary<string, global::Quicker.ActionRuntime.Abstractions.Models.ActionStepParam>(System.StringComparer.OrdinalIgnoreCase)");
        builder.Append("{ ");
        builder.Append(EmitInputParams(step.InputParams));
        builder.Append(" }, OutputParams = new System.Collections.Generic.Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase)");
        builder.Append("{ ");
        builder.Append(EmitOutputParams(step.OutputParams));
        builder.Append(" } }");
        return builder.ToString();
    }

    private static string EmitInputParams(System.Collections.Generic.IDictionary<string, ActionStepParam> inputParams)
    {
        // An empty dictionary yields an empty string, which leaves "{  }", a valid empty
        // collection initializer.
        if (inputParams.Count == 0)
        {
            return string.Empty;
        }

        // Sorting makes the emitted text the same whatever order the source dictionary enumerates
        // in. For example, keys "b" and "A" come out as ["A"] then ["b"].
        return string.Join(", ", inputParams.OrderBy(static pair => pair.Key, StringComparer.OrdinalIgnoreCase).Select(static pair =>
            "[" + StepCodegenHelper.CsStringLiteral(pair.Key) + "] = " + EmitParamLiteral(pair.Value)));
    }

    private static string EmitOutputParams(System.Collections.Generic.IDictionary<string, string> outputParams)
    {
        if (outputParams.Count == 0)
        {
            return string.Empty;
        }

        return string.Join(", ", outputParams.OrderBy(static pair => pair.Key, StringComparer.OrdinalIgnoreCase).Select(static pair =>
            "[" + StepCodegenHelper.CsStringLiteral(pair.Key) + "] = " + StepCodegenHelper.CsStringLiteral(pair.Value)));
    }

    private static string EmitParamLiteral(ActionStepParam param)
    {
        // A VarKey with any non-whitespace text wins and Value is dropped. For example, VarKey "
        // " with Value "abc" emits Value = "abc", and a null Value emits Value = "".
        if (!string.IsNullOrWhiteSpace(param.VarKey))
        {
            return "new global::Quicker.ActionRuntime.Abstractions.Models.ActionStepParam { VarKey = "
                + StepCodegenHelper.CsStringLiteral(param.VarKey) + " }";
        }

        return "new global::Quicker.ActionRuntime.Abstractions.Models.ActionStepParam { Value = "
            + StepCodegenHelper.CsStringLiteral(param.Value ?? string.Empty) + " }";
    }
}
