/*
 * Asks the host for the currently selected text using the step's method input. Text is requested
 * only when StepModuleOutputs reports that the step wants it. The outcome is mapped through
 * HostUiStepSupport.Complete.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Operations.Host;
using Quicker.ActionRuntime.Abstractions.Models;

// ReSharper disable InconsistentNaming
namespace Quicker.ActionRuntime.Core.Modules.Sys
{
    /// <summary>
    /// 获取选中文本。<c>method</c> 原样转发给宿主。
    /// </summary>
    public sealed class GetSelectedTextStepModule : RuntimeAttributeStepModule<GetSelectedTextStepModule.Params>
    {
        public const string StepKey = "sys:getSelectedText";

        public override string StepRunnerKey => StepKey;

        protected override StepResult ExecuteInternal(Params p)
        {
            var hostServices = p.Context.HostServices;
            var request = new GetSelectedTextRequest
            {
                Method = StepParamReader.ReadInputString(p.Context, p.Step, "method"),
                IncludeText = StepModuleOutputs.StepRequestsHostTextOutput(p.Step),
            };

            // A null host result is replaced by Unsupported for this step key.
            var result = hostServices.GetSelectedText(request)
                         ?? HostUiResult.Unsupported(StepKey);
            return HostUiStepSupport.Complete(p, result, "获取选中文本失败。");
        }

        public sealed class Params : RuntimeStepParams
        {
            public Params(ActionStep step, IRuntimeContext context) : base(step, context)
            {
            }
        }
    }
}
