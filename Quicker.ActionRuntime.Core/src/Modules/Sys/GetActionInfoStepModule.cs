/*
 * Resolves an action snapshot from the context's ActionInfo, either for the current action or by
 * ID, then writes it to the connected outputs through ActionInfoOutputRuntime. Each lookup failure
 * returns a failed result with InvalidParameter before any output is written.
 */
using System;
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core.Codegen;
using Quicker.ActionRuntime.Abstractions.Operations.Info;

// ReSharper disable InconsistentNaming
namespace Quicker.ActionRuntime.Core.Modules.Sys
{
    /// <summary>
    /// 获取动作信息（当前动作或按 ID），通过 ActionInfoOutputRuntime 写入已连接的输出。
    /// </summary>
    public sealed class GetActionInfoStepModule : IStepModule
    {
        public const string StepKey = "sys:getActionInfo";

        public string StepRunnerKey => StepKey;

        public StepResult Execute(ActionStep step, IRuntimeContext context)
        {
            // A missing target defaults to "byId". Any value other than "current" (case ignored)
            // also takes the ID path.
            var target = StepParamReader.ReadInputString(context, step, "target") ?? "byId";
            // The definition JSON is requested only when its output is mapped. Only the ID lookup
            // receives this flag.
            var includeJson = step.OutputParams.ContainsKey("actionDefinitionJson");

            ActionInfoSnapshot? snapshot;
            if (string.Equals(target, "current", StringComparison.OrdinalIgnoreCase))
            {
                // A null snapshot means the context has no action object, and the step fails.
                snapshot = context.ActionInfo.Current();
                if (snapshot == null)
                {
                    return StepResult.Failed("无法获取当前动作信息（上下文中没有动作对象）", ActionStopFlag.InvalidParameter);
                }
            }
            else
            {
                // The ID is trimmed, so an all-whitespace ID counts as missing and the step fails
                // before any lookup.
                var actionId = StepParamReader.ReadInputString(context, step, "actionId")?.Trim() ?? string.Empty;
                if (string.IsNullOrEmpty(actionId))
                {
                    return StepResult.Failed("未指定动作 ID", ActionStopFlag.InvalidParameter);
                }

                // A null result means no action has this ID, and the failure message includes the
                // ID.
                snapshot = context.ActionInfo.ById(actionId, includeJson);
                if (snapshot == null)
                {
                    return StepResult.Failed("未能根据 ID 找到动作：" + actionId, ActionStopFlag.InvalidParameter);
                }
            }

            // Reached only with a non-null snapshot from either branch.
            ActionInfoOutputRuntime.WriteConnectedOutputs(context, step, snapshot);
            return StepResult.Success;
        }
    }
}
