/*
 * Runs a named sub-program in a child scope of the current runtime and reports how it ended. The
 * sub-program is looked up by name and its inputs are written into the child. Its steps then run
 * through a precompiled runner or the interpreter. Outputs are copied back to the parent, and the
 * child's stop state is pushed up and mapped to an error record, or to null on success. One
 * TryExecute overload takes inputs and output names directly; the other reads them from an
 * ActionStep's "subProgram" and "var:" parameters. Execute wraps the step overload and turns any
 * error into a stop of the calling context.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core.Compilation;

namespace Quicker.ActionRuntime.Core.Compilation;

public static class CompiledSubProgramSupport
{
  /// <summary>
  /// Only acts on failure: a non-null error becomes context.Stop with its flag and message. On
  /// success the step overload has already written the "isSuccess" output.
  /// </summary>
  public static void Execute(IRuntimeContext context, ActionStep step)
  {
    ArgumentNullException.ThrowIfNull(context);
    ArgumentNullException.ThrowIfNull(step);

    SubProgramExecutionError? executionError = TryExecute(context, step);
    if (executionError is not null)
    {
      context.Stop(executionError.StopFlag, executionError.Message);
    }
  }

  /// <summary>
  /// Each inputs entry is set on the child under its own key. Each name in outs is copied back to
  /// the parent under the same name. Each outputMap entry copies the child variable named by its
  /// key into the parent variable named by its value.
  /// </summary>
  internal static SubProgramExecutionError? TryExecute(IRuntimeContext context, string subProgramName, Dictionary<string, object>? inputs, IReadOnlyList<string>? outs, Dictionary<string, string>? outputMap)
  {
    if (string.IsNullOrWhiteSpace(subProgramName))
    {
      return new SubProgramExecutionError("未指定子程序。", ActionStopFlag.Failed);
    }

    SubProgram? subProgram = context.FindSubProgram(subProgramName);
    if (subProgram == null)
    {
      return new SubProgramExecutionError($"未找到子程序：{subProgramName}", ActionStopFlag.Failed);
    }

    // The cast and child-scope creation sit before the try, so an exception here leaves the method
    // rather than becoming an error record. The using disposes the child when the method returns,
    // after outputs have been copied.
    var parentRuntime = context.AsRuntime();
    using RuntimeContext child = parentRuntime.CreateChildScope(subProgram);

    try
    {
      if (inputs != null)
      {
        foreach (var kv in inputs)
        {
          child.SetVar(kv.Key, kv.Value);
        }
      }

      RunSubProgramSteps(child, subProgram.Steps, subProgram.Variables);

      // ReturnError is checked before any output copy or stop propagation, so a failing
      // sub-program leaves the parent's variables and stop state untouched.
      if (child.ReturnError)
      {
        return new SubProgramExecutionError($"子程序 {subProgram.Name} 运行失败：{child.ReturnResult}", ActionStopFlag.Failed);
      }

      CopySubProgramOutputs(context, child, subProgram, outs, outputMap);
      // Propagation happens before the switch below reads the parent's StopFlag, so the result
      // reflects whatever stop state was carried over from the child.
      parentRuntime.PropagateStopFrom(child);

      // Succeeded and Stop both count as success. AbortedAll gets its own message, and any other
      // flag is returned as an error that keeps that flag and the parent's stop reason.
      return parentRuntime.StopFlag switch
      {
        ActionStopFlag.AbortedAll => new SubProgramExecutionError($"子程序({subProgram.Name})中强制停止动作。{parentRuntime.StopReason}", ActionStopFlag.AbortedAll),
        ActionStopFlag.Succeeded or ActionStopFlag.Stop => null,
        _ => new SubProgramExecutionError($"运行子程序({subProgram.Name})失败。{parentRuntime.StopReason}", parentRuntime.StopFlag),
      };
    }
    catch (ActionStopException)
    {
      // Rethrown so that a stop raised inside the sub-program is not swallowed by the general
      // catch and downgraded to a Failed record.
      throw;
    }
    catch (Exception ex)
    {
      return new SubProgramExecutionError($"运行子程序出错：{ex.Message}", ActionStopFlag.Failed);
    }
  }

  internal static SubProgramExecutionError? TryExecute(IRuntimeContext context, ActionStep step)
  {
    var subProgramName = StepParamReader.ReadInputString(context, step, "subProgram");
    if (string.IsNullOrWhiteSpace(subProgramName))
    {
      return new SubProgramExecutionError("未指定子程序。", ActionStopFlag.Failed);
    }

    SubProgram? subProgram = context.FindSubProgram(subProgramName);
    if (subProgram == null)
    {
      return new SubProgramExecutionError($"未找到子程序：{subProgramName}", ActionStopFlag.Failed);
    }

    var parentRuntime = context.AsRuntime();
    using RuntimeContext child = parentRuntime.CreateChildScope(subProgram);

    try
    {
      InitializeInputVariables(step, context, child, subProgram);
      // Inputs are resolved before any step runs. Copying outputs and propagating stop state must
      // follow the ReturnError check, as in the other overload.
      RunSubProgramSteps(child, subProgram.Steps, subProgram.Variables);

      if (child.ReturnError)
      {
        return new SubProgramExecutionError($"子程序 {subProgram.Name} 运行失败：{child.ReturnResult}", ActionStopFlag.Failed);
      }

      CopyOutputVariables(step, context, child, subProgram);
      // Runs after CopyOutputVariables, so a key that is both an IsOutput variable and a "var:"
      // output parameter is written twice. The second write, with stub handling applied, is the
      // one that remains.
      CopyMappedStepOutputs(step, context, child, subProgram);
      parentRuntime.PropagateStopFrom(child);

      SubProgramExecutionError? stopError = parentRuntime.StopFlag switch
      {
        ActionStopFlag.AbortedAll => new SubProgramExecutionError($"子程序({subProgram.Name})中强制停止动作。{parentRuntime.StopReason}", ActionStopFlag.AbortedAll),
        ActionStopFlag.Succeeded or ActionStopFlag.Stop => null,
        _ => new SubProgramExecutionError($"运行子程序({subProgram.Name})失败。{parentRuntime.StopReason}", parentRuntime.StopFlag),
      };
      if (stopError is not null)
      {
        return stopError;
      }
    }
    catch (ActionStopException)
    {
      throw;
    }
    catch (Exception ex)
    {
      return new SubProgramExecutionError($"运行子程序出错：{ex.Message}", ActionStopFlag.Failed);
    }

    // Reached only when no error was returned, so "isSuccess" is written as true here and never as
    // false.
    StepParamReader.WriteOutput(context, step, "isSuccess", true);
    return null;
  }

  /// <summary>
  /// 运行非操作步骤（子程序/自定义命令等）的子步骤集合。<para/>通过进程内编译缓存（<see cref="CompiledProgramCacheHost.Shared"/>）
  /// 取得/就绪一份已预编译的 Runner 再执行，命中后进入热路径；缓存未命中（编译中/失败/禁用）则回退解释执行。
  /// </summary>
  private static void RunSubProgramSteps(RuntimeContext child, IList<ActionStep> steps, IList<ActionVariable> variables)
  {
    // With no steps nothing runs; the child keeps only the seeded inputs, which the output copiers
    // then treat as stub values.
    if (steps == null || steps.Count == 0)
    {
      return;
    }

    // The cache is keyed on the step list and variable declarations. A result without a runner
    // (still compiling, failed or disabled) falls through to interpretation.
    var compiled = CompiledProgramCacheHost.Shared.GetOrCompile(steps, variables);
    if (compiled.IsSuccess && compiled.Runner is not null)
    {
      compiled.Runner.Execute(child);
      return;
    }

    InterpretiveStepRunner.RunChildSteps(child, steps);
  }

  /// <summary>
  /// Only declared variables that have a matching "var:&lt;key&gt;" input parameter are seeded.
  /// Values are resolved against the parent context, so parameter expressions see the caller's
  /// variables, not the child's.
  /// </summary>
  private static void InitializeInputVariables(ActionStep step, IRuntimeContext parentContext, RuntimeContext child, SubProgram subProgram)
  {
    foreach (ActionVariable variable in subProgram.Variables)
    {
      if (string.IsNullOrEmpty(variable.Key))
      {
        continue;
      }

      var paramKey = "var:" + variable.Key;
      if (step.InputParams.TryGetValue(paramKey, out ActionStepParam? param) && param is not null)
      {
        object? value = StepParamReader.ResolveParamValue(parentContext, param);
        child.SetVar(variable.Key, value);
      }
    }
  }

  /// <summary>
  /// 子程序没有步骤时视为桩：其输出值按类型规整为占位值；否则输出原样传递。
  /// </summary>
  private static object? ResolveStubSubProgramOutputValue(object? value, bool useStubOutput)
  {
    return !useStubOutput ? value : SubProgramStubSupport.ResolveStubOutputValue(value);
  }

  private static void CopySubProgramOutputs(IRuntimeContext parentContext, RuntimeContext child, SubProgram subProgram, IReadOnlyList<string>? outs, Dictionary<string, string>? outputMap)
  {
    // A sub-program with a null or empty step list is treated as a stub for every output copied
    // below.
    var useStubOutput = subProgram.Steps == null || subProgram.Steps.Count <= 0;

    if (outs?.Count > 0)
    {
      foreach (var outputName in outs)
      {
        if (!string.IsNullOrWhiteSpace(outputName))
        {
          object? outputValue = ResolveStubSubProgramOutputValue(child.GetVar(outputName), useStubOutput);
          parentContext.SetVar(outputName, outputValue);
        }
      }
    }

    if (outputMap?.Count > 0)
    {
      foreach (var kv in outputMap)
      {
        // Unlike outs, map keys and values are not checked for whitespace before use.
        object? outputValue = ResolveStubSubProgramOutputValue(child.GetVar(kv.Key), useStubOutput);
        parentContext.SetVar(kv.Value, outputValue);
      }
    }
  }

  private static void CopyMappedStepOutputs(ActionStep step, IRuntimeContext parentContext, RuntimeContext child, SubProgram subProgram)
  {
    var useStubOutput = subProgram.Steps == null || subProgram.Steps.Count <= 0;
    foreach (var outParam in step.OutputParams)
    {
      // The prefix test ignores case, and the slice drops the four characters of "var:" to get the
      // child variable name; for example, "VAR:total" reads child variable "total".
      if (!outParam.Key.StartsWith("var:", StringComparison.OrdinalIgnoreCase))
      {
        continue;
      }

      var varName = outParam.Key[4..];
      object? value = ResolveStubSubProgramOutputValue(child.GetVar(varName), useStubOutput);
      StepParamReader.WriteOutput(parentContext, step, outParam.Key, value);
    }
  }

  private static void CopyOutputVariables(ActionStep step, IRuntimeContext parentContext, RuntimeContext child, SubProgram subProgram)
  {
    foreach (ActionVariable variable in subProgram.Variables)
    {
      // Needs IsOutput true and a non-empty key. These values are written without stub handling,
      // unlike CopyMappedStepOutputs.
      if (variable is { IsOutput: true, Key.Length: > 0 })
      {
        var outKey = "var:" + variable.Key;
        StepParamReader.WriteOutput(parentContext, step, outKey, child.GetVar(variable.Key));
      }
    }
  }

  internal sealed record SubProgramExecutionError(string Message, ActionStopFlag StopFlag);
}
