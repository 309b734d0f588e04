/*
 * Starts the program, document or command in the "path" input through RunOperations.Execute and
 * completes the step with its result. Each output (pid, mainWinHandle, mainWinTitle, stdout,
 * stdoutOnly, stderr, exitCode) is asked for only when the step declares it.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Abstractions.Operations.Core;
using Quicker.ActionRuntime.Core.Operations;

namespace Quicker.ActionRuntime.Core.Modules.Sys;

/// <summary>
/// Maps step inputs onto a RunRequest and leaves all process work to RunOperations.Execute.
/// </summary>
public sealed class RunStepModule : RuntimeOperationStepModule<RunStepModule.Params>
{
    public const string StepKey = "sys:run";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        // A missing path becomes an empty string, so RunRequest.Path is never null. A missing
        // outputEncoding becomes "oem". Arguments, working directory, window style, credentials
        // and environment variables pass through as raw text, or null when absent.
        var result = RunOperations.Execute(new RunRequest
        {
            Path = StepParamReader.ReadInputString(p.Context, p.Step, "path") ?? string.Empty,
            Arguments = StepParamReader.ReadInputString(p.Context, p.Step, "arguments"),
            AlternativePath = StepParamReader.ReadInputString(p.Context, p.Step, "alternativePath"),
            SetWorkingDir = StepParamReader.ReadInputString(p.Context, p.Step, "setWorkingDir"),
            WindowStyle = StepParamReader.ReadInputString(p.Context, p.Step, "windowStyle"),
            RunAsAdmin = StepParamReader.ReadInputBoolean(p.Context, p.Step, "runAsAdmin"),
            WaitInputIdle = StepParamReader.ReadInputBoolean(p.Context, p.Step, "waitInputIdle"),
            WaitExit = StepParamReader.ReadInputBoolean(p.Context, p.Step, "waitExit"),
            OutputEncoding = StepParamReader.ReadInputString(p.Context, p.Step, "outputEncoding") ?? "oem",
            Username = StepParamReader.ReadInputString(p.Context, p.Step, "username"),
            Password = StepParamReader.ReadInputString(p.Context, p.Step, "password"),
            EnvVariables = StepParamReader.ReadInputString(p.Context, p.Step, "envVariables"),
            IncludePid = p.Step.OutputParams.ContainsKey("pid"),
            IncludeMainWinHandle = p.Step.OutputParams.ContainsKey("mainWinHandle"),
            IncludeMainWinTitle = p.Step.OutputParams.ContainsKey("mainWinTitle"),
            IncludeStdout = p.Step.OutputParams.ContainsKey("stdout"),
            IncludeStdoutOnly = p.Step.OutputParams.ContainsKey("stdoutOnly"),
            IncludeStderr = p.Step.OutputParams.ContainsKey("stderr"),
            IncludeExitCode = p.Step.OutputParams.ContainsKey("exitCode")
        });
        // Hands the result to the base class's Complete, along with the text it is given for a
        // failed run.
        return Complete(p, result, "运行程序失败。");
    }

    public sealed class Params : RuntimeStepParams
    {
        /// <summary>
        /// Only forwards the step and context to the base parameters.
        /// </summary>
        public Params(ActionStep step, IRuntimeContext context) : base(step, context) { }
    }
}
