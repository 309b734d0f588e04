/*
 * Opens a host list editor on the step's list input, with an optional title. It requests the
 * edited list back when a "list" output is mapped, and maps the host result through
 * HostUiStepSupport.Complete.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Operations.Host;
using Quicker.ActionRuntime.Abstractions.Models;

// ReSharper disable InconsistentNaming
namespace Quicker.ActionRuntime.Core.Modules.Sys
{
    /// <summary>
    /// 列表编辑。连接了 <c>list</c> 输出时请求宿主返回编辑后的列表。
    /// </summary>
    public sealed class ManageListStepModule : RuntimeAttributeStepModule<ManageListStepModule.Params>
    {
        public const string StepKey = "sys:manageList";

        public override string StepRunnerKey => StepKey;

        protected override StepResult ExecuteInternal(Params p)
        {
            // The list is read untyped and handed to the host as is. Only null is rejected.
            var list = StepParamReader.ReadInput(p.Context, p.Step, "list");
            if (list == null)
            {
                // isSuccess=false is written before failing, so mapped outputs show the failure
                // even though the host is never called.
                StepParamReader.WriteOutput(p.Context, p.Step, "isSuccess", false);
                return StepResult.Failed("列表参数不能为空。", ActionStopFlag.InvalidParameter);
            }

            var hostServices = p.Context.HostServices;
            var request = new ManageListRequest
            {
                List = list,
                Title = StepParamReader.ReadInputString(p.Context, p.Step, "title"),
                IncludeList = p.Step.OutputParams.ContainsKey("list"),
            };

            // A null host result becomes Unsupported for this step key.
            var result = hostServices.ManageList(request) ?? HostUiResult.Unsupported(StepKey);
            return HostUiStepSupport.Complete(p, result, "列表编辑器不可用。");
        }

        public sealed class Params : RuntimeStepParams
        {
            public Params(ActionStep step, IRuntimeContext context) : base(step, context)
            {
            }
        }
    }
}
