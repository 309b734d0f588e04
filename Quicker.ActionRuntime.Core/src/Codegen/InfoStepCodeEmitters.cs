/*
 * Generates C# statements for the action-info and system-info steps. The action-info emitter
 * declares a local __actionInfo, then appends the catalog's statements that read from it, so those
 * must stay after the declaration. The system-info emitter turns each output its catalog reports
 * as connected into one set-variable statement, so a step with none connected yields an empty
 * list.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Compilation;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Abstractions.Operations.Info;

namespace Quicker.ActionRuntime.Core.Codegen;

public sealed class GetActionInfoStepCodeEmitter : IStepCodeEmitter
{
    public string StepRunnerKey => "sys:getActionInfo";

    public IReadOnlyList<string> EmitStatements(ActionStep step)
    {
        ArgumentNullException.ThrowIfNull(step);

        var target = StepCodegenHelper.EmitInputExpression(step, "target");
        var actionId = StepCodegenHelper.EmitInputExpression(step, "actionId");
        // This is baked into the generated call as a literal, and ToLowerInvariant turns "True"
        // into the C# keyword true. The definition is requested only when actionDefinitionJson is
        // connected.
        var withDefinition = step.OutputParams.ContainsKey("actionDefinitionJson");

        var statements = new List<string>
        {
            $"var __actionInfo = string.Equals(Convert.ToString({target}) ?? \"byId\", \"current\", StringComparison.OrdinalIgnoreCase)" +
            $" ? ctx.ActionInfo.Current()" +
            $" : ctx.ActionInfo.ById(Convert.ToString({actionId}) ?? \"\", {withDefinition.ToString().ToLowerInvariant()});",
        };

        statements.AddRange(ActionInfoOutputCatalog.EmitCodegenStatements(step, "__actionInfo"));

        return statements;
    }
}

public sealed class GetSysInfoStepCodeEmitter : IStepCodeEmitter
{
    public string StepRunnerKey => "sys:getSysInfo";

    public IReadOnlyList<string> EmitStatements(ActionStep step)
    {
        ArgumentNullException.ThrowIfNull(step);

        return SysInfoOutputCatalog.GetConnectedOutputs(step).Select(SysInfoOutputCatalog.EmitSetVarStatement).ToList();
    }
}
