/*
 * Lets scripts work with a runtime context and a module registry. Scripts read and write the
 * context's variables, run registered step modules by key with their parameters turned into step
 * inputs, and run subprograms through the "sys:subprogram" step. Keys starting with "__rt_" hold
 * values this class stores itself, such as temporary inputs and subprogram outputs, and they are
 * hidden from script variables and ignored when imported from them. Each step or subprogram call
 * first checks the context's stop flag, and a failed step result becomes a ScriptHostException.
 * _stepCallCounter numbers calls so each call's output variables get distinct names within one
 * execution, and ResetForExecution restarts it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Abstractions.Operations.Core;
using Quicker.ActionRuntime.Abstractions.Scripting;
using Quicker.ActionRuntime.Core;
using Quicker.ActionRuntime.Core.Operations;
using Quicker.ActionRuntime.Scripting.Internal;
using System.Linq;

namespace Quicker.ActionRuntime.Scripting;

/// <summary>
/// 脚本动作对未来脚本侧暴露的相对稳定宿主边界。
/// 这里只负责把现有运行时能力组织成可调用接口，不依赖任何外部脚本宿主项目。
/// </summary>
public sealed class ScriptHostApi : IScriptHostApi
{
    private readonly IRuntimeContext _context;
    private readonly ModuleRegistry _registry;
    /// <summary>
    /// Per-instance call number. It is incremented before each RunStepForResult and RunSp call and
    /// used to name that call's output variables. It starts at zero and returns to zero in
    /// ResetForExecution.
    /// </summary>
    private int _stepCallCounter;

    /// <summary>
    /// Both arguments are required, and a null throws ArgumentNullException before any field is
    /// set.
    /// </summary>
    public ScriptHostApi(IRuntimeContext context, ModuleRegistry registry)
    {
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(registry);
        _context = context;
        _registry = registry;
    }

    /// <inheritdoc />
    public IHostServices HostServices => _context.HostServices;

    /// <inheritdoc />
    public string Input => _context.InputParam;

    /// <inheritdoc />
    public IReadOnlyDictionary<string, object?> GetScriptVariables()
    {
        // Builds a fresh case-insensitive dictionary, so adding or removing keys in the result
        // does not change the context. The "__rt_" test is ordinal and therefore case-sensitive.
        return _context.GetVariables()
            .Where(pair => !pair.Key.StartsWith("__rt_", StringComparison.Ordinal))
            .ToDictionary(
                pair => pair.Key,
                pair => pair.Value,
                StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// 一次性把上下文变量直接落到宿主集合中。
    /// 这样脚本读取既保持现有对外 API，也避免启动时重复 SetVariable。
    /// </summary>
    internal void SeedVarsBag(ScriptVarsBag bag)
    {
        // Applies the same prefix filter as GetScriptVariables but writes each entry straight into
        // the bag without an intermediate dictionary. Seed does not mark entries dirty, so seeded
        // values are not written back by a dirty sync.
        foreach (var (key, value) in _context.GetVariables())
        {
            if (!key.StartsWith("__rt_", StringComparison.Ordinal))
            {
                bag.Seed(key, value);
            }
        }
    }

    /// <summary>
    /// 每次脚本执行前重置内部步骤计数器，避免多次执行时子变量名冲突。
    /// </summary>
    internal void ResetForExecution()
    {
        _stepCallCounter = 0;
    }

    /// <summary>
    /// 脚本集合节流的 flush 回调会把脏 key 增量回写到了 ActionContext。
    /// 与 <see cref="ImportVariables"/> 不同，这里只接受已经过滤过一次的条目，无需再二次 LINQ，
    /// 也绕开了 IEnumerable 接口虚拟调用。
    /// </summary>
    internal void ImportScriptVariable(string key, object? value)
    {
        // Blank and "__rt_" keys are dropped silently. This keeps script writes from overwriting
        // this class's temporary inputs and subprogram output variables.
        if (string.IsNullOrWhiteSpace(key)
            || key.StartsWith("__rt_", StringComparison.Ordinal))
        {
            return;
        }

        // The value is converted from script form by ScriptValueConverter before storing,
        // including the null that the bag sends for a deleted key.
        _context.SetVar(key, ScriptValueConverter.FromScriptValue(value));
    }

    /// <inheritdoc />
    public void ImportVariables(IReadOnlyDictionary<string, object?> variables)
    {
        // A null dictionary throws. Individual blank or "__rt_" keys are skipped by the same rule
        // as ImportScriptVariable.
        ArgumentNullException.ThrowIfNull(variables);
        foreach (var (key, value) in variables)
        {
            if (string.IsNullOrWhiteSpace(key)
                || key.StartsWith("__rt_", StringComparison.Ordinal))
            {
                continue;
            }

            _context.SetVar(key, ScriptValueConverter.FromScriptValue(value));
        }
    }

    /// <inheritdoc />
    public void RunStep(
        string stepKey,
        IReadOnlyDictionary<string, object?>? parameters = null,
        IReadOnlyDictionary<string, string>? outputs = null)
    {
        // The output mapping is passed as given and no call number is taken, so the caller chooses
        // the target variable names.
        RunStepInternal(stepKey, parameters, outputs);
    }

    /// <inheritdoc />
    public object? RunStepForResult(
        string stepKey,
        IReadOnlyDictionary<string, object?>? parameters = null,
        params string[] outputKeys)
    {
        // A new call number is taken first, so the output variable names built from outputKeys
        // differ from those of earlier calls in this execution.
        var outputMappings = ScriptStepResultHelper.BuildOutputMappings(Interlocked.Increment(ref _stepCallCounter), outputKeys);
        RunStepInternal(stepKey, parameters, outputMappings);
        // After the step runs, each mapped variable is read back through the context, and the
        // helper reduces that set to the single returned value.
        return ScriptStepResultHelper.NormalizeOutputs(ScriptStepResultHelper.ReadOutputs(key => _context.GetVar(key), outputMappings));
    }

    /// <inheritdoc />
    public void Delay(int milliseconds)
    {
        // The stop check comes before waiting, so a stopped action throws instead of delaying. The
        // delay also receives the context's stop check.
        EnsureCanContinue();
        RuntimeOperations.Delay(milliseconds, _context.IsShouldStopAction);
    }

    /// <inheritdoc />
    public object? RunSp(string subProgramName, IReadOnlyDictionary<string, object?>? inputs = null)
    {
        // Name validation and the stop check both happen before the lookup, so a blank name throws
        // ArgumentException even when the action has stopped.
        ArgumentException.ThrowIfNullOrWhiteSpace(subProgramName);
        EnsureCanContinue();

        var subProgram = _context.FindSubProgram(subProgramName);
        if (subProgram == null)
        {
            throw new ScriptHostException($"Subprogram not found: {subProgramName}");
        }

        // The call number is taken only after the lookup succeeds, so a missing subprogram does
        // not use one up.
        var callId = Interlocked.Increment(ref _stepCallCounter);
        var parameters = BuildSubProgramParameters(subProgramName, inputs);
        // Only variables marked as outputs with a non-blank key are collected. Each one's
        // "var:key" output is routed to a private "__rt_sub_{callId}_{key}" variable; for example,
        // call 3 with output "result" writes "__rt_sub_3_result".
        var outputKeys = subProgram.Variables
            .Where(variable => variable.IsOutput && !string.IsNullOrWhiteSpace(variable.Key))
            .Select(variable => variable.Key)
            .ToArray();
        var outputMappings = BuildSubProgramOutputMappings(outputKeys, callId);

        // The call runs through the registry like any other step, so a missing "sys:subprogram"
        // module or a failed run throws ScriptHostException.
        RunStepInternal("sys:subprogram", parameters, outputMappings);

        // With no output variables there is nothing to read back. A subprogram with no steps
        // returns the stub result text, and any other subprogram returns null.
        if (outputKeys.Length == 0)
        {
            var steps = subProgram.Steps;
            return steps == null || steps.Count <= 0
                ? SubProgramStubSupport.ResolveStubResultText()
                : null;
        }

        var outputs = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        foreach (var key in outputKeys)
        {
            // Looks the key up in the same "var:" form the mappings were built with. The value is
            // then read from its private variable and returned under the subprogram's own variable
            // name after the stub output resolver.
            var localKey = outputMappings[$"var:{key}"];
            var value = _context.GetVar(localKey);
            outputs[key] = SubProgramStubSupport.ResolveStubOutputValue(value);
        }

        return ScriptStepResultHelper.NormalizeOutputs(outputs);
    }

    /// <inheritdoc />
    public IReadOnlyDictionary<string, object?> PickVariables(params string[] keys)
    {
        var result = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        // No keys gives an empty case-insensitive dictionary. Blank keys are skipped, and any
        // other key gets whatever GetVar returns for it.
        if (keys.Length == 0)
        {
            return result;
        }

        foreach (var key in keys)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                continue;
            }

            result[key] = _context.GetVar(key);
        }

        return result;
    }

    /// <inheritdoc />
    public void Log(string message)
    {
        _context.Logger.Info(message);
    }

    /// <inheritdoc />
    public string HttpGet(string url)
    {
        // Sends a GET with ExpireSeconds set to 15. Warnings from the operation go to the logger,
        // and only the response content is returned.
        ArgumentException.ThrowIfNullOrWhiteSpace(url);
        var response = HttpOperations.Execute(new HttpRequestOptions
        {
            Url = url,
            Method = "GET",
            ExpireSeconds = 15,
        }, message => _context.Logger.Warning(message));
        return response.Content;
    }

    /// <inheritdoc />
    public void Notify(string message)
    {
        UiOperations.Notify(_context.HostServices, message, null);
    }

    /// <inheritdoc />
    public object? EvalExpression(string expression, bool useVariables = true)
    {
        return _context.EvalExpression(expression, useVariables);
    }

    /// <inheritdoc />
    public string Interpolate(string template)
    {
        return _context.Interpolate(template);
    }

    /// <summary>
    /// Shared path for RunStep, RunStepForResult and RunSp. It checks the stop flag, resolves the
    /// module by key, builds an ActionStep and executes it against this same context.
    /// </summary>
    private void RunStepInternal(
        string stepKey,
        IReadOnlyDictionary<string, object?>? parameters,
        IReadOnlyDictionary<string, string>? outputs)
    {
        EnsureCanContinue();

        var module = _registry.Get(stepKey);
        if (module == null)
        {
            throw new ScriptHostException($"Unsupported step key: {stepKey}");
        }

        // Output mappings are copied into a new case-insensitive dictionary, so the step never
        // holds the caller's instance, and a null mapping becomes an empty one.
        var step = new ActionStep
        {
            StepRunnerKey = stepKey,
            InputParams = BuildInputParams(parameters),
            OutputParams = outputs == null
                ? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                : new Dictionary<string, string>(outputs, StringComparer.OrdinalIgnoreCase),
        };

        var result = module.Execute(step, _context);
        if (!result.IsSuccess)
        {
            // The exception carries the step's own message when it has one, or otherwise a generic
            // message naming the step key.
            throw new ScriptHostException(string.IsNullOrWhiteSpace(result.Message)
                ? $"Step failed: {stepKey}"
                : result.Message);
        }
    }

    private static Dictionary<string, object?> BuildSubProgramParameters(
        string subProgramName,
        IReadOnlyDictionary<string, object?>? inputs)
    {
        // Puts the subprogram name under "subProgram" and each non-blank input under "var:key".
        // For example, inputs {x: 1} become {subProgram: name, "var:x": 1}, so an input named
        // "subProgram" cannot collide with the name entry.
        var parameters = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase)
        {
            ["subProgram"] = subProgramName,
        };

        if (inputs == null)
        {
            return parameters;
        }

        foreach (var (key, value) in inputs)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                continue;
            }

            parameters[$"var:{key}"] = value;
        }

        return parameters;
    }

    private static Dictionary<string, string> BuildSubProgramOutputMappings(
        IEnumerable<string> logicalOutputKeys,
        int callId)
    {
        var mappings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var logicalKey in logicalOutputKeys)
        {
            // Keys that differ only in case collapse into one entry because the dictionary ignores
            // case.
            mappings[$"var:{logicalKey}"] = $"__rt_sub_{callId}_{logicalKey}";
        }

        return mappings;
    }

    private void EnsureCanContinue()
    {
        // Any stop flag other than None makes further host calls throw, so the script sees an
        // exception rather than a silent no-op.
        if (_context.StopFlag != ActionStopFlag.None)
        {
            throw new ScriptHostException("Action execution has already stopped.");
        }
    }

    private Dictionary<string, ActionStepParam> BuildInputParams(IReadOnlyDictionary<string, object?>? parameters)
    {
        // Missing or empty parameters give an empty input set. Otherwise every key, blank ones
        // included, goes through CreateInputParam.
        if (parameters == null || parameters.Count == 0)
        {
            return new Dictionary<string, ActionStepParam>(StringComparer.OrdinalIgnoreCase);
        }

        var result = new Dictionary<string, ActionStepParam>(StringComparer.OrdinalIgnoreCase);
        foreach (var (key, value) in parameters)
        {
            result[key] = CreateInputParam(key, value);
        }

        return result;
    }

    private ActionStepParam CreateInputParam(string key, object? value)
    {
        // Numbers are stored in a temporary "__rt_in_{key}" variable and passed by reference,
        // which keeps their numeric type instead of turning them into text. For example, "count" =
        // 5 sets "__rt_in_count" to 5.
        if (IsNumericInputValue(value))
        {
            var tempVarKey = $"__rt_in_{key}";
            _context.SetVar(tempVarKey, value);
            return new ActionStepParam { VarKey = tempVarKey };
        }

        // null, strings and booleans are passed inline as text.
        if (ShouldInlineInputValue(value))
        {
            return new ActionStepParam
            {
                Value = ConvertInputValue(value),
            };
        }

        // Any other value, such as a list or object, goes through a temporary variable under the
        // same name pattern as numbers. It replaces any earlier value stored for that parameter
        // key.
        var fallbackTempVarKey = $"__rt_in_{key}";
        _context.SetVar(fallbackTempVarKey, value);
        return new ActionStepParam
        {
            VarKey = fallbackTempVarKey,
        };
    }

    private static bool IsNumericInputValue(object? value)
    {
        return value is byte or sbyte or short or ushort or int or uint or long or ulong or float or double or decimal;
    }

    private static bool ShouldInlineInputValue(object? value)
    {
        return value == null
               || value is string
               || value is bool
               || value is byte or sbyte or short or ushort or int or uint or long or ulong or float or double or decimal;
    }

    private static string? ConvertInputValue(object? value)
    {
        // Booleans become lowercase "true" or "false". Formattable values use the invariant
        // culture, so 1.5 becomes "1.5" on any machine, and other values use ToString.
        return value switch
        {
            null => null,
            bool boolValue => boolValue ? "true" : "false",
            IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString(),
        };
    }
}
