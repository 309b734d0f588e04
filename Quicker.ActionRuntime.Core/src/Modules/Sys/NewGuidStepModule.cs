/*
 * Generates a GUID string in the format named by the "format" input and writes it to the "output"
 * parameter. Any exception from SysOperations.NewGuid is returned as a failed step that carries
 * the exception message.
 */
using Quicker.ActionRuntime.Abstractions.Operations.Core;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core.Operations;

namespace Quicker.ActionRuntime.Core.Modules.Sys;

public sealed class NewGuidStepModule : RuntimeAttributeStepModule<NewGuidStepModule.Params>
{
    public const string StepKey = "sys:newGuid";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        try
        {
            p.SetOutput(SysOperations.NewGuid(p.Format));
            return StepResult.Success;
        }
        catch (Exception ex)
        {
            // The failure text is a fixed lead-in followed by the exception message.
            return StepResult.Failed($"生成 GUID 失败：{ex.Message}", ActionStopFlag.Fail);
        }
    }

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, IRuntimeContext context) : base(step, context) { }

        /// <summary>
        /// Format is read again on every access. A missing input defaults to "D".
        /// </summary>
        public string Format => StepParamReader.ReadInputString(Context, Step, "format") ?? "D";

        /// <summary>
        /// Always writes to the fixed "output" key of the step.
        /// </summary>
        public void SetOutput(string value)
        {
            StepParamReader.WriteOutput(Context, Step, "output", value);
        }
    }
}
