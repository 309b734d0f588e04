/*
 * Draws a random number between the min and max inputs and writes it to "output". Params reads
 * min, max and isInt lazily, so each property access reads the step input again.
 * SysOperations.Random performs the draw itself.
 */
using Quicker.ActionRuntime.Abstractions.Operations.Core;
using System.Globalization;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core.Operations;

namespace Quicker.ActionRuntime.Core.Modules.Sys;

public sealed class RandomNumStepModule : RuntimeAttributeStepModule<RandomNumStepModule.Params>
{
    public const string StepKey = "sys:randomNum";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        // With no inputs the call receives min 0, max 100 and isInt true. Min and max are passed
        // exactly as read.
        p.SetOutput(SysOperations.Random(p.Min, p.Max, p.IsInt));
        return StepResult.Success;
    }

    /// <summary>
    /// Boxed double, float, long and int values are used directly, and strings are parsed with
    /// invariant culture. For example "2.5" gives 2.5, while "2,5" gives the default. Null and any
    /// other type, such as decimal or bool, also give the default.
    /// </summary>
    private static double ReadInputDouble(IRuntimeContext context, ActionStep step, string key, double defaultValue)
    {
        var value = StepParamReader.ReadInput(context, step, key);
        return value switch
        {
            null => defaultValue,
            double d => d,
            float f => f,
            long l => l,
            int i => i,
            string s when double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed) => parsed,
            _ => defaultValue
        };
    }

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, IRuntimeContext context) : base(step, context) { }

        public double Min => ReadInputDouble(Context, Step, "min", 0);

        public double Max => ReadInputDouble(Context, Step, "max", 100);

        /// <summary>
        /// isInt defaults to true when the input is absent.
        /// </summary>
        public bool IsInt => StepParamReader.ReadInputBoolean(Context, Step, "isInt", true);

        public void SetOutput(object? value)
        {
            StepParamReader.WriteOutput(Context, Step, "output", value);
        }
    }
}
