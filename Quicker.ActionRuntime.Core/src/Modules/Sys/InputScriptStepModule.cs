/*
 * Sends the step's keys text to the host as script input and maps the host's result to outputs
 * through HostUiStepSupport.Complete.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Operations.Host;
using Quicker.ActionRuntime.Abstractions.Models;

// ReSharper disable InconsistentNaming
namespace Quicker.ActionRuntime.Core.Modules.Sys
{
    /// <summary>
    /// 输入脚本。宿主不支持时返回失败的 StepResult。
    /// </summary>
    public sealed class InputScriptStepModule : RuntimeAttributeStepModule<InputScriptStepModule.Params>
    {
        public const string StepKey = "sys:inputScript";

        public override string StepRunnerKey => StepKey;

        protected override StepResult ExecuteInternal(Params p)
        {
            var hostServices = p.Context.HostServices;
            var request = new InputScriptRequest
            {
                Keys = StepParamReader.ReadInputString(p.Context, p.Step, "keys") ?? string.Empty,
            };

            // When the host returns null, the Unsupported result stands in, and Complete turns it
            // into the step's outcome with the default message.
            var result = hostServices.InputScript(request)
                         ?? HostUiResult.Unsupported(StepKey);
            return HostUiStepSupport.Complete(p, result, "输入脚本失败。");
        }

        public sealed class Params : RuntimeStepParams
        {
            public Params(ActionStep step, IRuntimeContext context) : base(step, context)
            {
            }
        }
    }
}
