/*
 * Evaluates the step's expression text with NumOperations.Eval against the runtime context, then
 * writes the result to output and sets isSuccess. A null or empty expression fails before any
 * evaluation. Setting onUiThread only logs a warning, and evaluation stays on the calling thread.
 * An exception during evaluation is both logged as an error and returned as a failed result with
 * the same message.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core.Operations;

namespace Quicker.ActionRuntime.Core.Modules.Expr;

/// <summary>复刻 quicker_sys:evalExpression。</summary>
public sealed class EvalExpressionStepModule : RuntimeAttributeStepModule<EvalExpressionStepModule.Params>
{
    public const string StepKey = "sys:evalexpression";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        if (string.IsNullOrEmpty(p.Expression))
        {
            return StepResult.Failed("要执行的表达式为空。");
        }

        if (p.OnUiThread)
        {
            p.Context.Logger.Warning("onUiThread 在 ActionRuntime 中尚未支持，将在当前线程执行表达式。");
        }

        try
        {
            var result = NumOperations.Eval(p.Context, p.Expression);
            p.SetOutput(result);
            p.SetIsSuccess(true);
            return StepResult.Success;
        }
        catch (Exception ex)
        {
            p.Context.Logger.Error($"表达式执行失败: {ex.Message}");
            return StepResult.Failed($"表达式执行失败: {ex.Message}");
        }
    }

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, IRuntimeContext context) : base(step, context) { }

        /// <summary>
        /// The expression is read with ReadExpressionText, not with ReadInputString like the other
        /// string inputs.
        /// </summary>
        public string? Expression => StepParamReader.ReadExpressionText(Context, Step, "expression");

        public bool OnUiThread => StepParamReader.ReadInputBoolean(Context, Step, "onUiThread", false);

        public void SetOutput(object? value) => StepParamReader.WriteOutput(Context, Step, "output", value);

        public void SetIsSuccess(bool value) => StepParamReader.WriteOutput(Context, Step, "isSuccess", value);
    }
}
