/*
 * Shows a host selection dialog built from the split items text, an optional title and the
 * multiSelect flag. It requests the selection only when a "selected" output is mapped, and maps
 * the host result through HostUiStepSupport.Complete.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Operations.Host;
using Quicker.ActionRuntime.Abstractions.Models;

// ReSharper disable InconsistentNaming
namespace Quicker.ActionRuntime.Core.Modules.Sys
{
    /// <summary>
    /// 选择对话框。<c>multiSelect</c> 控制是否多选；连接了 <c>selected</c> 输出时请求宿主返回选中项。
    /// </summary>
    public sealed class SelectStepModule : RuntimeAttributeStepModule<SelectStepModule.Params>
    {
        public const string StepKey = "sys:select";

        public override string StepRunnerKey => StepKey;

        protected override StepResult ExecuteInternal(Params p)
        {
            var itemsText = StepParamReader.ReadInputString(p.Context, p.Step, "items") ?? string.Empty;
            var hostServices = p.Context.HostServices;
            var request = new SelectionDialogRequest
            {
                Items = HostUiStepSupport.SplitItems(itemsText),
                Title = StepParamReader.ReadInputString(p.Context, p.Step, "title"),
                MultiSelect = StepParamReader.ReadInputBoolean(p.Context, p.Step, "multiSelect", false),
                IncludeSelected = p.Step.OutputParams.ContainsKey("selected"),
            };

            // A null host result becomes Unsupported for this step key before the mapping.
            var result = hostServices.ShowSelectionDialog(request)
                         ?? HostUiResult.Unsupported(StepKey);
            return HostUiStepSupport.Complete(p, result, "选择对话框失败。");
        }

        public sealed class Params : RuntimeStepParams
        {
            public Params(ActionStep step, IRuntimeContext context) : base(step, context)
            {
            }
        }
    }
}
