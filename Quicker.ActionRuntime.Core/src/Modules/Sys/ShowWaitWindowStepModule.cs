/*
 * Shows or closes the host wait window, then always writes isSuccess=true and returns success,
 * whatever the host did.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Operations.Host;
using Quicker.ActionRuntime.Abstractions.Models;

// ReSharper disable InconsistentNaming
namespace Quicker.ActionRuntime.Core.Modules.Sys
{
    /// <summary>
    /// 等待窗口。<c>close=true</c> 关闭已显示的等待窗口（由宿主处理）。
    /// </summary>
    public sealed class ShowWaitWindowStepModule : RuntimeAttributeStepModule<ShowWaitWindowStepModule.Params>
    {
        public const string StepKey = "sys:showWaitWin";

        public override string StepRunnerKey => StepKey;

        protected override StepResult ExecuteInternal(Params p)
        {
            // ShowWaitWindow's return value, if it has one, is not inspected, so a host that
            // cannot show the window still lets the step succeed.
            p.Context.HostServices.ShowWaitWindow(new ShowWaitWindowRequest
            {
                Message = StepParamReader.ReadInputString(p.Context, p.Step, "message"),
                Close = StepParamReader.ReadInputBoolean(p.Context, p.Step, "close", false),
            });

            // This output is written unconditionally before the step returns.
            StepParamReader.WriteOutput(p.Context, p.Step, "isSuccess", true);
            return StepResult.Success;
        }

        public sealed class Params : RuntimeStepParams
        {
            public Params(ActionStep step, IRuntimeContext context) : base(step, context)
            {
            }
        }
    }
}
