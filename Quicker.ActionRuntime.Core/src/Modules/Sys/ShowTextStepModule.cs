/*
 * Opens a host text window from the step's title, content and readOnly inputs, then maps the
 * host's result to step outputs through HostUiStepSupport.Complete.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Operations.Host;
using Quicker.ActionRuntime.Abstractions.Models;

// ReSharper disable InconsistentNaming
namespace Quicker.ActionRuntime.Core.Modules.Sys
{
    /// <summary>
    /// 显示文本窗口。宿主负责展示；本模块只转发参数。
    /// </summary>
    public sealed class ShowTextStepModule : RuntimeAttributeStepModule<ShowTextStepModule.Params>
    {
        public const string StepKey = "sys:showText";

        public override string StepRunnerKey => StepKey;

        protected override StepResult ExecuteInternal(Params p)
        {
            var hostServices = p.Context.HostServices;
            var request = new ShowTextRequest
            {
                Title = StepParamReader.ReadInputString(p.Context, p.Step, "title"),
                Content = StepParamReader.ReadInputString(p.Context, p.Step, "content") ?? string.Empty,
                ReadOnly = StepParamReader.ReadInputBoolean(p.Context, p.Step, "readOnly", true),
            };

            // If the host returns null, an Unsupported result for this step key takes its place,
            // so Complete always receives a result.
            var result = hostServices.ShowTextWindow(request)
                         ?? HostUiResult.Unsupported(StepKey);
            return HostUiStepSupport.Complete(p, result, "显示文本窗口失败。");
        }

        public sealed class Params : RuntimeStepParams
        {
            public Params(ActionStep step, IRuntimeContext context) : base(step, context)
            {
            }
        }
    }
}
