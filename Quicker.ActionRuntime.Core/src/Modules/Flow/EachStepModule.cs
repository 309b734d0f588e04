/*
 * Runs the child steps once for each item of the "input" value, in order on the current thread,
 * because multi-threading is only warned about. Before each pass it writes the current item and
 * its zero-based index. ToEnumerable turns null, collections and text into a sequence, and any
 * other input fails the step. After each pass LoopControlHelper.ShouldExitLoop decides whether the
 * loop ends early.
 */
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Core.Modules.Flow;

public sealed class EachStepModule : RuntimeAttributeStepModule<EachStepModule.Params>
{
    public const string StepKey = "sys:each";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        if (p.UseMultiThread)
        {
            p.Context.Logger.Warning("多线程模式在 ActionRuntime 中尚未支持，将按单线程执行。");
        }
        System.Collections.IEnumerable enumerable;
        try
        {
            // Only InvalidDataException becomes a step failure with its message; other exceptions
            // from enumerating the input pass through.
            enumerable = ToEnumerable(p.Input);
        }
        catch (InvalidDataException ex)
        {
            return StepResult.Failed(ex.Message);
        }

        // With no children the input is still checked, but no item or count output is written.
        if (p.ChildSteps.Count == 0)
        {
            return StepResult.Success;
        }

        var index = 0;
        foreach (var item in enumerable)
        {
            p.SetItem(item);
            // count holds the index of the current item, so the third item writes 2.
            p.SetCount(index);
            p.Context.RunChildSteps(p.ChildSteps);
            // The check runs after every pass, and an early exit still returns Success.
            if (LoopControlHelper.ShouldExitLoop(p.Context))
            {
                return StepResult.Success;
            }
            index++;
        }
        return StepResult.Success;
    }

    internal static System.Collections.IEnumerable ToEnumerable(object? input)
    {
        if (input is null)
        {
            return Array.Empty<object?>();
        }

        // A string is also IEnumerable of char, so it is excluded here and split as text below
        // instead.
        if (input is System.Collections.IEnumerable enumerable and not string)
        {
            return enumerable;
        }

        if (input is string text)
        {
            // Entries are split on CR, LF and comma, then trimmed, and blank ones are dropped: "a,
            // b\r\n,c" gives "a", "b", "c".
            return text.Split(new[] { '\r', '\n', ',' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        }

        throw new InvalidDataException("输入的数据不是可枚举对象。");
    }

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, Abstractions.IRuntimeContext context) : base(step, context)
        {
        }

        public bool UseMultiThread => StepParamReader.ReadInputBoolean(Context, Step, "useMultiThread");
        public object? Input => StepParamReader.ReadInput(Context, Step, "input");
        /// <summary>
        /// IfSteps holds the loop body; a null value is treated as an empty list.
        /// </summary>
        public IList<ActionStep> ChildSteps => Step.IfSteps ?? new List<ActionStep>();
        public void SetItem(object? value) => StepParamReader.WriteOutput(Context, Step, "item", value);
        public void SetCount(int value) => StepParamReader.WriteOutput(Context, Step, "count", value);
    }
}
