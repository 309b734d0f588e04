/*
 * Forwards the method input to the host's text-selection toolbar. It uses the same request type as
 * getSelectedText but a different host call, then maps the result to outputs through
 * HostUiStepSupport.Complete.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Operations.Host;
using Quicker.ActionRuntime.Abstractions.Models;

// ReSharper disable InconsistentNaming
namespace Quicker.ActionRuntime.Core.Modules.Sys
{
    /// <summary>
    /// 文本选择工具条。
    /// </summary>
    public sealed class TextSelectToolsStepModule : RuntimeAttributeStepModule<TextSelectToolsStepModule.Params>
    {
        public const string StepKey = "sys:textSelectTools";

        public override string StepRunnerKey => StepKey;

        protected override StepResult ExecuteInternal(Params p)
        {
            var hostServices = p.Context.HostServices;
            var request = new GetSelectedTextRequest
            {
                Method = StepParamReader.ReadInputString(p.Context, p.Step, "method"),
                IncludeText = StepModuleOutputs.StepRequestsHostTextOutput(p.Step),
            };

            // A null host result becomes Unsupported for this step key, so the step still ends
            // with a mapped result.
            var result = hostServices.ShowTextSelectTools(request)
                         ?? HostUiResult.Unsupported(StepKey);
            return HostUiStepSupport.Complete(p, result, "文本选择工具不可用。");
        }

        public sealed class Params : RuntimeStepParams
        {
            public Params(ActionStep step, IRuntimeContext context) : base(step, context)
            {
            }
        }
    }
}
