/*
 * Runs the "sys:runScript" step. It reads the script text and sends it either to a shell executor
 * or to a JavaScript engine; for JavaScript, it wraps the step's context in a new ScriptHostApi
 * that the script calls back into. The engine comes from RuntimeServices when one is registered,
 * and otherwise from the constructor argument or a new JintScriptEngine. After a successful
 * JavaScript run, the script's return values become context variables and the step's exitCode and
 * isSuccess outputs are written.
 */
using System;
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Abstractions.Scripting;
using Quicker.ActionRuntime.Core;
using Quicker.ActionRuntime.Core.Operations;

namespace Quicker.ActionRuntime.Scripting;

/// <summary>
/// 执行脚本内容的步骤。
/// </summary>
public sealed class ScriptStepModule : RuntimeAttributeStepModule<ScriptStepModule.Params>
{
    /// <summary>步骤键。</summary>
    public const string StepKey = "sys:runScript";

    private readonly IScriptEngine _scriptEngine;
    private readonly ModuleRegistry _registry;

    /// <inheritdoc />
    public ScriptStepModule(ModuleRegistry registry, IScriptEngine? scriptEngine = null)
    {
        ArgumentNullException.ThrowIfNull(registry);
        _registry = registry;
        // This engine is only the fallback, because ResolveScriptEngine checks RuntimeServices
        // first on every execution.
        _scriptEngine = scriptEngine ?? new JintScriptEngine();
    }

    /// <inheritdoc />
    public override string StepRunnerKey => StepKey;

    /// <param name="context">运行时上下文。</param>
    public sealed class Params(ActionStep step, IRuntimeContext context) : RuntimeStepParams(step, context)
    {
    }

    /// <inheritdoc />
    protected override StepResult ExecuteInternal(Params p)
    {
        // "code" is read only when reading "script" returns null, so a blank non-null "script" is
        // not replaced by "code" and fails the check below.
        var scriptContent = StepParamReader.ReadInputString(p.Context, p.Step, "script")
                            ?? StepParamReader.ReadInputString(p.Context, p.Step, "code");
        if (string.IsNullOrWhiteSpace(scriptContent))
        {
            return StepResult.Failed("Script content is empty.");
        }

        var scriptType = StepParamReader.ReadInputString(p.Context, p.Step, "type");
        // The "type" value and the content together choose the route. A shell script returns the
        // executor's result directly, without the timeout, main-function or mode settings read
        // below.
        if (!RunScriptHostExecutor.ShouldExecuteAsJavaScript(scriptType, scriptContent))
        {
            return RunScriptHostExecutor.ExecuteShell(p.Context, p.Step, scriptContent);
        }

        // Defaults apply when the inputs are absent: a 30000 ms timeout and no required main
        // function.
        var timeoutMs = StepParamReader.ReadInputInt32(
            p.Context,
            p.Step,
            "timeoutMs",
            30000);
        var requireMain = StepParamReader.ReadInputBoolean(
            p.Context,
            p.Step,
            "requireMain",
            false);
        // A new host is created per execution, so its call counter starts at zero for every run of
        // this step.
        var scriptHostApi = new ScriptHostApi(p.Context, _registry);
        var scriptEngine = ResolveScriptEngine();
        // The "mode" input is parsed case-insensitively, and a missing or unrecognised value
        // leaves the enum's default.
        var result = scriptEngine.Execute(
            scriptContent,
            scriptHostApi,
            new ScriptExecutionOptions
            {
                TimeoutMs = timeoutMs,
                RequireMainFunction = requireMain,
                EntryMode = Enum.TryParse(StepParamReader.ReadInputString(p.Context, p.Step, "mode"), true, out ScriptEntryMode mode) ? mode : default,
            });

        if (!result.IsSuccess)
        {
            // The engine's error message is used when present, otherwise a generic one.
            return StepResult.Failed(result.ErrorMessage ?? "Script execution failed.");
        }

        if (result.ReturnValues != null)
        {
            // Return values are written straight to the context by key, with blank keys skipped.
            // No "__rt_" filter or ScriptValueConverter step is applied here, unlike
            // ImportVariables.
            foreach (var (key, value) in result.ReturnValues)
            {
                if (!string.IsNullOrWhiteSpace(key))
                {
                    p.Context.SetVar(key, value);
                }
            }
        }

        StepParamReader.WriteOutput(p.Context, p.Step, "exitCode", result.ExitCode);
        // Always true at this point, because failed runs have already returned above.
        StepParamReader.WriteOutput(p.Context, p.Step, "isSuccess", true);
        return StepResult.Success;
    }

    private IScriptEngine ResolveScriptEngine()
    {
        // A registered engine takes precedence over the one given to the constructor.
        return RuntimeServices.TryResolve<IScriptEngine>(out var engine)
            ? engine
            : _scriptEngine;
    }
}
