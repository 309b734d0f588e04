/*
 * Writes system information to the step's connected outputs through SysInfoOutputRuntime and
 * always succeeds, reading no inputs.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core.Codegen;

// ReSharper disable InconsistentNaming
namespace Quicker.ActionRuntime.Core.Modules.Sys
{
    /// <summary>
    /// 获取系统信息：通过 SysInfoOutputRuntime 写入已连接的输出。
    /// </summary>
    public sealed class GetSysInfoStepModule : IStepModule
    {
        public const string StepKey = "sys:getSysInfo";

        public string StepRunnerKey => StepKey;

        public StepResult Execute(ActionStep step, IRuntimeContext context)
        {
            // Which values are written is decided by SysInfoOutputRuntime from the step's outputs.
            SysInfoOutputRuntime.WriteConnectedOutputs(context, step);
            return StepResult.Success;
        }
    }
}
