/*
 * Emits C# statements for flow steps: a delay in milliseconds, and fixed break and continue calls
 * on ctx.Flow that ignore every step input.
 */
using Quicker.ActionRuntime.Abstractions.Compilation;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Core.Codegen;

public sealed class WaitTimeStepCodeEmitter : IStepCodeEmitter
{
    public string StepRunnerKey => "sys:delay";

    public IReadOnlyList<string> EmitStatements(ActionStep step)
    {
        var delay = StepCodegenHelper.EmitInputExpression(step, "delayMs");
        // Same default as WaitTimeStepModule: 100 ms when delayMs is not given.
        if (delay == "null") delay = "100";
        // Convert.ToInt32 in the generated code accepts numbers or numeric strings; for example, a
        // delayMs of "250" yields DelayMs(250).
        return new[] { "ctx.Flow.DelayMs(Convert.ToInt32(" + delay + "));" };
    }
}

public sealed class BreakStepCodeEmitter : IStepCodeEmitter
{
    public string StepRunnerKey => "sys:break";

    public IReadOnlyList<string> EmitStatements(ActionStep step) => new[] { "ctx.Flow.Break();" };
}

public sealed class ContinueStepCodeEmitter : IStepCodeEmitter
{
    public string StepRunnerKey => "sys:continue";

    public IReadOnlyList<string> EmitStatements(ActionStep step) => new[] { "ctx.Flow.Continue();" };
}
