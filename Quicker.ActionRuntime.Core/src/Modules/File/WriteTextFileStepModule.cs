/*
 * Writes the "content" text to the expanded "filePath" through the context's file reader, with
 * the line ending, trailing new line, encoding, UTF-8 BOM and append options the inputs give.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Abstractions.Operations.File;

namespace Quicker.ActionRuntime.Core.Modules.File;

public sealed class WriteTextFileStepModule : RuntimeAttributeStepModule<WriteTextFileStepModule.Params>
{
    public const string StepKey = "sys:WriteTextFile";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        // The path is expanded by RuntimePaths and an absent path or content becomes an empty
        // string; the other options are passed exactly as read, leaving their defaults to the file
        // service.
        p.Context.File.WriteText(
            RuntimePaths.ExpandPath(StepParamReader.ReadInputString(p.Context, p.Step, "filePath") ?? string.Empty),
            StepParamReader.ReadInputString(p.Context, p.Step, "content") ?? string.Empty,
            new WriteTextFileOptions
            {
                NewLineChars = StepParamReader.ReadInputString(p.Context, p.Step, "newLineChars"),
                AddNewLine = StepParamReader.ReadInputBoolean(p.Context, p.Step, "addNewLine"),
                Encoding = StepParamReader.ReadInputString(p.Context, p.Step, "encoding"),
                AddUtf8Bom = StepParamReader.ReadInputBoolean(p.Context, p.Step, "addUtf8Bom"),
                AppendMode = StepParamReader.ReadInputBoolean(p.Context, p.Step, "appendMode")
            });
        // No failed StepResult is produced here; an exception thrown by WriteText leaves this
        // method before Success is returned.
        return StepResult.Success;
    }

    /// <summary>
    /// Declares no typed inputs; every value is read straight from the step in ExecuteInternal.
    /// </summary>
    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, IRuntimeContext context) : base(step, context)
        {
        }
    }
}
