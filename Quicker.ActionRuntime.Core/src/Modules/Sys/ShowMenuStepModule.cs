/*
 * Shows a host menu at a screen position. The items text is split into entries, and whether the
 * host should report the chosen item depends on the step's outputs. The host result goes through
 * HostUiStepSupport.Complete.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Operations.Host;
using Quicker.ActionRuntime.Abstractions.Models;

// ReSharper disable InconsistentNaming
namespace Quicker.ActionRuntime.Core.Modules.Sys
{
    /// <summary>
    /// 菜单。<c>items</c> 按换行、<c>|</c>、<c>;</c> 切分为菜单项（忽略空项）。
    /// </summary>
    public sealed class ShowMenuStepModule : RuntimeAttributeStepModule<ShowMenuStepModule.Params>
    {
        public const string StepKey = "sys:showmenu";

        public override string StepRunnerKey => StepKey;

        protected override StepResult ExecuteInternal(Params p)
        {
            var itemsText = StepParamReader.ReadInputString(p.Context, p.Step, "items") ?? string.Empty;
            var hostServices = p.Context.HostServices;
            var request = new ShowMenuRequest
            {
                Items = HostUiStepSupport.SplitItems(itemsText),
                X = StepParamReader.ReadInputInt32(p.Context, p.Step, "x", 0),
                Y = StepParamReader.ReadInputInt32(p.Context, p.Step, "y", 0),
                IncludeSelected = p.Step.OutputParams.ContainsKey("selected"),
            };

            // A null host result is replaced by Unsupported for this step key.
            var result = hostServices.ShowMenu(request) ?? HostUiResult.Unsupported(StepKey);
            return HostUiStepSupport.Complete(p, result, "显示菜单失败。");
        }

        public sealed class Params : RuntimeStepParams
        {
            public Params(ActionStep step, IRuntimeContext context) : base(step, context)
            {
            }
        }
    }
}
