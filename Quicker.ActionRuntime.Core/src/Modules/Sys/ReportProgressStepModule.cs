/*
 * Sends a progress percent and message to the host, then always writes isSuccess=true and returns
 * success without looking at any host response.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Operations.Host;
using Quicker.ActionRuntime.Abstractions.Models;

// ReSharper disable InconsistentNaming
namespace Quicker.ActionRuntime.Core.Modules.Sys
{
    /// <summary>
    /// 上报进度，并输出 <c>isSuccess=true</c>。
    /// </summary>
    public sealed class ReportProgressStepModule : RuntimeAttributeStepModule<ReportProgressStepModule.Params>
    {
        public const string StepKey = "sys:reportProgress";

        public override string StepRunnerKey => StepKey;

        protected override StepResult ExecuteInternal(Params p)
        {
            p.Context.HostServices.ReportProgress(new ReportProgressRequest
            {
                Percent = StepParamReader.ReadInputInt32(p.Context, p.Step, "percent", 0),
                Message = StepParamReader.ReadInputString(p.Context, p.Step, "message"),
            });

            // Written regardless of what the host did with the report.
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
