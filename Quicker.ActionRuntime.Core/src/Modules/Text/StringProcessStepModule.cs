/*
 * Step that reads the data and method inputs plus numeric start, length and width and a padding
 * character, passes them to StringProcessOperations.Process, and writes the result to output and
 * true to isSuccess.
 */
using System;
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Core.Modules.Text;

public sealed class StringProcessStepModule : RuntimeAttributeStepModule<StringProcessStepModule.Params>
{
    public const string StepKey = "sys:stringProcess";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        try
        {
            int start = StepParamReader.ReadInputInt32(p.Context, p.Step, "start", 0);
            // A missing length is 0, which StringProcessOperations reads as "to the end".
            int length = StepParamReader.ReadInputInt32(p.Context, p.Step, "length", 0);
            int totalWidth = StepParamReader.ReadInputInt32(p.Context, p.Step, "totalWidth", 0);
            var paddingChar = ReadPaddingChar(p.Context, p.Step);

            string result = Operations.StringProcessOperations.Process(
                p.Data,
                p.Method,
                new Quicker.ActionRuntime.Abstractions.Operations.Core.StringProcessOptions
                {
                    Start = start,
                    Length = length,
                    TotalWidth = totalWidth,
                    PaddingChar = paddingChar
                });
            p.SetOutput(result);
            p.SetIsSuccess(true);
            return StepResult.Success;
        }
        catch (Exception ex)
        {
            // Any exception, from reading inputs or from processing, becomes a failed result with
            // its message; neither output nor isSuccess is written when reading or processing
            // throws.
            return StepResult.Failed(ex.Message);
        }
    }

    private static char ReadPaddingChar(IRuntimeContext context, ActionStep step)
    {
        string value = StepParamReader.ReadInputString(context, step, "paddingChar");
        // Only the first character counts, so "ab" pads with 'a'; null or empty falls back to a
        // space.
        if (!string.IsNullOrEmpty(value))
        {
            return value[0];
        }

        return ' ';
    }

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, IRuntimeContext context) : base(step, context)
        {
        }

        /// <summary>
        /// Missing data or method read as empty strings, never null.
        /// </summary>
        public string Data =>
            StepParamReader.ReadInputString(Context, Step, "data") ?? string.Empty;

        public string Method =>
            StepParamReader.ReadInputString(Context, Step, "method") ?? string.Empty;

        public void SetOutput(string value) => StepParamReader.WriteOutput(Context, Step, "output", value);

        public void SetIsSuccess(bool value) => StepParamReader.WriteOutput(Context, Step, "isSuccess", value);
    }
}
