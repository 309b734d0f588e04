/*
 * Reads, writes and deletes keyed state, either for the current action or in a global shared area.
 * The type input is parsed into an operation kind, a scope and a UI flag, and any kind that needs
 * host UI fails at once. The request goes to the registered IStateStorageOperations, or else to a
 * new StateStorageOperationsService. A successful Get then gets its default-value and isEmpty
 * handling in this class, while every other result goes through the shared output writer.
 */
using Quicker.ActionRuntime.Abstractions.Operations.Core;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core.Operations;
using Quicker.ActionRuntime.Core.Operations.Services;

namespace Quicker.ActionRuntime.Core.Modules.Sys;

/// <summary>
/// 状态存储（`sys:stateStorage`）步骤。
///
/// - 存/删等操作：通过 <see cref="IStateStorageOperations"/> 执行，未注册时使用 <see cref="StateStorageOperationsService"/>；
/// - 取（Get）：值为空时回退到 defaultValue，再写出 value/isEmpty/isSuccess。
/// </summary>
public sealed class StateStorageStepModule : RuntimeAttributeStepModule<StateStorageStepModule.Params>
{
    public const string StepKey = "sys:stateStorage";
    /// <summary>
    /// This value replaces the "global" scope, so every action reads and writes the same shared
    /// area.
    /// </summary>
    internal const string GlobalSharedStatesActionId = "global_shared_states";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        var type = StepParamReader.ReadInputString(p.Context, p.Step, "type");
        StateStorageKind kind;
        string scope;
        bool needsUi;
        // A null or unrecognised type fails the step, and a null type is shown as "(empty)" in the
        // message.
        if (!StateStorageOperations.TryParseQuickerType(type, out kind, out scope, out needsUi))
        {
            return StepResult.Failed($"不支持的状态存储操作：{type ?? "(empty)"}", ActionStopFlag.Fail);
        }
        if (needsUi)
        {
            return StepResult.Failed($"{type} 需要 Quicker 宿主 UI，ActionRuntime 不支持。", ActionStopFlag.Fail);
        }

        // A missing key becomes an empty string rather than null.
        var key = StepParamReader.ReadInputString(p.Context, p.Step, "key") ?? string.Empty;
        var value = StepParamReader.ReadInput(p.Context, p.Step, "value");

        // 存储值为 *NULL* 时视为删除
        if (kind == StateStorageKind.Set && string.Equals(value?.ToString(), "*NULL*", StringComparison.Ordinal))
        {
            kind = StateStorageKind.Delete;
        }

        // The scope resolves like this: "action" with ActionId "a1" becomes "a1", "global" becomes
        // global_shared_states, and "action" with a blank ActionId stays "action".
        var request = new StateStorageRequest
        {
            Operation = kind,
            OperationKey = type,
            Scope = ResolveStateStorageScope(scope, p.Context.ActionId),
            Key = key,
            Value = value,
            IncludeValue = p.Step.OutputParams.ContainsKey("value")
        };

        // When no implementation is registered, a new service is built with a null argument on
        // every run.
        var svc = p.Context.Operations.TryGet<IStateStorageOperations>(out var impl)
            ? impl!
            : new StateStorageOperationsService(null);
        var stateResult = svc.Execute(request);

        // get 额外处理 defaultValue + isEmpty
        if (stateResult.IsSuccess && kind == StateStorageKind.Get)
        {
            var raw = stateResult.Outputs.TryGetValue("value", out var v) ? v : null;
            // A stored empty string counts as missing too, so it is replaced by defaultValue. A
            // null defaultValue leaves raw as it was.
            if (raw == null || raw is string s && string.IsNullOrEmpty(s))
            {
                var desktopDefault = StepParamReader.ReadInput(p.Context, p.Step, "defaultValue");
                if (desktopDefault != null) raw = desktopDefault;
            }

            // A successful Get writes value and isEmpty here instead of going through
            // WriteConditionalOutputs, and each is written only when declared.
            if (p.Step.OutputParams.ContainsKey("value")) StepParamReader.WriteOutput(p.Context, p.Step, "value", raw);
            if (p.Step.OutputParams.ContainsKey("isEmpty"))
            {
                // isEmpty checks the final value after the default is applied. For example, a
                // stored "" with defaultValue "x" writes value "x" and isEmpty false. A non-string
                // value whose ToString is empty also counts as empty.
                var isEmpty = raw == null || string.IsNullOrEmpty(raw.ToString());
                StepParamReader.WriteOutput(p.Context, p.Step, "isEmpty", isEmpty);
            }
        }
        else
        {
            // A failed Get and every other kind take the shared conditional output path.
            StepModuleOutputs.WriteConditionalOutputs(p.Context, p.Step, stateResult);
        }

        // isSuccess 无条件写出
        StepParamReader.WriteOutput(p.Context, p.Step, "isSuccess", stateResult.IsSuccess);

        // When the service gives no error message, a fixed text is used instead.
        return stateResult.IsSuccess ? StepResult.Success : StepResult.Failed(stateResult.ErrorMessage ?? "状态存取失败。", ActionStopFlag.Fail);
    }

    //   action → 当前 actionId
    //   global → global_shared_states（全局共享）
    internal static string ResolveStateStorageScope(string? scope, string? actionId) => scope switch
    {
        "action" when !string.IsNullOrWhiteSpace(actionId) => actionId!,
        "global" => GlobalSharedStatesActionId,
        _ => scope
    };

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, IRuntimeContext context) : base(step, context) { }
    }
}
