/*
 * Turns a tree of action steps into lines of C# source for the compiled action. EmitSteps walks
 * one list in order and hands each step to EmitStep, which dispatches on the runner key.
 * Control-flow keys (if, simpleIf, repeat, each, group, subprogram, break, continue, stop,
 * comment) are written inline, and nested lists recurse back into EmitSteps one indent deeper.
 * Other steps use a registered emitter, or fall back to a generated call that runs the step
 * through the interpreter. One StepEmitState is shared by the whole recursion, so generated names
 * stay unique, and every level merges its children's unsupported and fallback keys into its own
 * result.
 */
namespace Quicker.ActionRuntime.Core.Compilation;

using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core.Codegen;

/// <summary>
/// C# 源码发射公共逻辑。
/// 将 ActionStep 列表转换为 C# 源码行，供动作编译器生成代码使用。
/// </summary>
internal static class StepListCodeEmitter
{
    /// <summary>
    /// 将步骤列表转换为 C# 源码行（基于已注册的步骤代码发射器）。
    /// </summary>
    public static StepListEmitResult EmitSteps(
        IList<ActionStep> steps,
        StepCodeEmitterRegistry registry,
        string indent = "        ",
        StepEmitContext context = StepEmitContext.Linear,
        int loopDepth = 0,
        StepEmitState? state = null,
        bool insideLoop = false)
    {
        // A fresh state is created only by the top call; nested calls pass theirs down, so
        // NextGroupId keeps counting across the whole tree.
        state ??= new StepEmitState();
        // A loop body turns insideLoop on. If branches and groups inside a loop pass it through,
        // while group bodies outside a loop call with the default false. This flag decides whether
        // break and continue become C# statements or ctx.Flow calls.
        insideLoop |= context == StepEmitContext.LoopBody;

        var result = new StepListEmitResult();
        // A null or empty list yields an empty result with no lines and no keys.
        if (steps == null || steps.Count == 0)
        {
            return result;
        }

        var terminated = false;
        foreach (var step in steps)
        {
            // After a break, continue or stop has been emitted, the remaining siblings would sit
            // after a jump and never run. They are dropped entirely, so their fallback keys are
            // not reported either.
            if (terminated)
            {
                break;
            }

            // A disabled step leaves no lines and does not end the list.
            if (step.Disabled)
            {
                continue;
            }

            var stepResult = EmitStep(step, registry, indent, context, loopDepth, state, insideLoop);
            result.Lines.AddRange(stepResult.Lines);
            result.UnsupportedStepKeys.AddRange(stepResult.UnsupportedStepKeys);
            result.FallbackStepKeys.AddRange(stepResult.FallbackStepKeys);

            // Example: for [A, break, B], the lines of A and the break are kept and B is never
            // emitted.
            if (stepResult.TerminatesSiblingSteps)
            {
                terminated = true;
            }
        }

        return result;
    }

    private static StepListEmitResult EmitStep(
        ActionStep step,
        StepCodeEmitterRegistry registry,
        string indent,
        StepEmitContext context,
        int loopDepth,
        StepEmitState state,
        bool insideLoop)
    {
        // The control-flow keys are checked before the registry, so a registered emitter for one
        // of these keys is never used; all key checks ignore case.
        if (IsIfStep(step.StepRunnerKey))
        {
            return EmitIfStep(step, registry, indent, includeElse: true, context, loopDepth, state, insideLoop);
        }

        if (IsSimpleIfStep(step.StepRunnerKey))
        {
            return EmitIfStep(step, registry, indent, includeElse: false, context, loopDepth, state, insideLoop);
        }

        if (IsRepeatStep(step.StepRunnerKey))
        {
            return EmitRepeatStep(step, registry, indent, loopDepth, state);
        }

        if (IsEachStep(step.StepRunnerKey))
        {
            return EmitEachStep(step, registry, indent, loopDepth, state);
        }

        if (IsSubProgramStep(step.StepRunnerKey))
        {
            return EmitSubProgramStep(step, indent, state);
        }

        if (IsGroupStep(step.StepRunnerKey))
        {
            return EmitGroupStep(step, registry, indent, context, loopDepth, state, insideLoop);
        }

        if (IsBreakStep(step.StepRunnerKey))
        {
            return EmitBreakStep(indent, context, insideLoop);
        }

        if (IsContinueStep(step.StepRunnerKey))
        {
            return EmitContinueStep(indent, context, insideLoop);
        }

        if (IsStopStep(step.StepRunnerKey))
        {
            return EmitStopStep(step, indent, context, insideLoop, state);
        }

        if (IsCommentStep(step.StepRunnerKey))
        {
            return EmitCommentStep(step, indent);
        }

        // Steps the registry cannot emit, and steps whose failure must be handled as data rather
        // than by stopping, are emitted as an interpreter call.
        if (!registry.CanEmit(step.StepRunnerKey) || KeepsFailure(step))
        {
            return EmitInterpretiveFallback(step, indent);
        }

        var statements = registry.EmitStatements(step);
        // An emitter that returns no statements counts as unable to emit the step, so that step
        // also falls back.
        if (statements.Count == 0)
        {
            return EmitInterpretiveFallback(step, indent);
        }

        var result = new StepListEmitResult();
        // A step that declares locals gets its own block, so two such steps can share a scope.
        var scoped = statements.Any(stmt => stmt.StartsWith("var ", StringComparison.Ordinal));
        // Only a statement starting with exactly "var " triggers the braces; a declaration with an
        // explicit type is not wrapped.
        if (scoped) result.Lines.Add(indent + "{");
        foreach (var stmt in statements)
        {
            result.Lines.Add(indent + stmt);
        }
        if (scoped) result.Lines.Add(indent + "}");

        // The step's delay comes after its statements and outside the scope braces.
        if (step.DelayMs > 0)
        {
            result.Lines.Add($"{indent}ctx.Flow.DelayMs({step.DelayMs});");
        }

        return result;
    }

    private static StepListEmitResult EmitIfStep(
        ActionStep step,
        StepCodeEmitterRegistry registry,
        string indent,
        bool includeElse,
        StepEmitContext context,
        int loopDepth,
        StepEmitState state,
        bool insideLoop)
    {
        var result = new StepListEmitResult();
        // The condition input defaults to false when absent.
        var condition = StepCodegenHelper.EmitInputBoolean(step, "condition", false);
        result.Lines.Add($"{indent}if ({condition})");
        result.Lines.Add($"{indent}{{");

        // Branches keep the same context and loop flag, so a break or continue inside a branch
        // still targets the enclosing loop or group. The if step itself never ends its siblings,
        // even when both branches break.
        var thenResult = EmitSteps(step.IfSteps, registry, indent + "    ", context, loopDepth, state, insideLoop);
        result.Lines.AddRange(thenResult.Lines);
        result.UnsupportedStepKeys.AddRange(thenResult.UnsupportedStepKeys);
        result.FallbackStepKeys.AddRange(thenResult.FallbackStepKeys);

        result.Lines.Add($"{indent}}}");

        // sys:simpleIf ignores ElseSteps, and a null or empty else list writes no else block.
        if (includeElse && step.ElseSteps is { Count: > 0 })
        {
            result.Lines.Add($"{indent}else");
            result.Lines.Add($"{indent}{{");

            var elseResult = EmitSteps(step.ElseSteps, registry, indent + "    ", context, loopDepth, state, insideLoop);
            result.Lines.AddRange(elseResult.Lines);
            result.UnsupportedStepKeys.AddRange(elseResult.UnsupportedStepKeys);
            result.FallbackStepKeys.AddRange(elseResult.FallbackStepKeys);

            result.Lines.Add($"{indent}}}");
        }

        if (step.DelayMs > 0)
        {
            result.Lines.Add($"{indent}ctx.Flow.DelayMs({step.DelayMs});");
        }

        return result;
    }

    private static StepListEmitResult EmitRepeatStep(
        ActionStep step,
        StepCodeEmitterRegistry registry,
        string indent,
        int loopDepth,
        StepEmitState state)
    {
        var result = new StepListEmitResult();
        // A repeat with no body emits nothing at all, not even its delay.
        if (step.IfSteps == null || step.IfSteps.Count == 0)
        {
            return result;
        }

        // The body is emitted before the header so its keys can be collected, but its lines are
        // appended only after the header. loopDepth + 1 gives nested loops distinct variable
        // names.
        var nestedBody = EmitSteps(step.IfSteps, registry, indent + "    ", StepEmitContext.LoopBody, loopDepth + 1, state, insideLoop: false);
        result.UnsupportedStepKeys.AddRange(nestedBody.UnsupportedStepKeys);
        result.FallbackStepKeys.AddRange(nestedBody.FallbackStepKeys);

        // Defaults are count 1, start index 0 and a delay of 0 between rounds; the delay
        // expression is cast to int in the generated call.
        var countExpr = StepCodegenHelper.EmitInputInt64(step, "count", 1L);
        var startIndexExpr = StepCodegenHelper.EmitInputInt64(step, "startIndex", 0L);
        var repeatDelayMsExpr = StepCodegenHelper.EmitInputInt64(step, "repeatDelayMs", 0L);
        var hasStopCondition = step.InputParams.ContainsKey("stopCondition");
        // On a repeat, the "count" output receives the current index from the loop variable, not a
        // total.
        var hasIndexVar = !string.IsNullOrWhiteSpace(StepCodegenHelper.EmitOutputVarKey(step, "count"));

        // Example: depth 0 gives __repeat_idx_0 and a repeat nested in it gives __repeat_idx_1,
        // because C# rejects a nested local that reuses an enclosing local's name.
        var loopVar = $"__repeat_idx_{loopDepth}";
        result.Lines.Add($"{indent}foreach (var {loopVar} in ctx.Flow.Repeat({countExpr}, {startIndexExpr}, (int){repeatDelayMsExpr}))");
        result.Lines.Add($"{indent}{{");

        // The stop condition is tested at the top of each round, before the index is written and
        // before the body runs.
        if (hasStopCondition)
        {
            var stopCondition = StepCodegenHelper.EmitInputBoolean(step, "stopCondition", false);
            result.Lines.Add($"{indent}    if ({stopCondition}) break;");
        }

        if (hasIndexVar)
        {
            result.Lines.Add($"{indent}    {StepCodegenHelper.EmitSetOutputVarStatement(step, "count", loopVar, state.Vars)}");
        }

        result.Lines.AddRange(nestedBody.Lines);
        result.Lines.Add($"{indent}}}");

        if (step.DelayMs > 0)
        {
            result.Lines.Add($"{indent}ctx.Flow.DelayMs({step.DelayMs});");
        }

        return result;
    }

    private static StepListEmitResult EmitEachStep(
        ActionStep step,
        StepCodeEmitterRegistry registry,
        string indent,
        int loopDepth,
        StepEmitState state)
    {
        var result = new StepListEmitResult();
        // An each step with no body emits nothing, including its delay.
        if (step.IfSteps == null || step.IfSteps.Count == 0)
        {
            return result;
        }

        var nestedBody = EmitSteps(step.IfSteps, registry, indent + "    ", StepEmitContext.LoopBody, loopDepth + 1, state, insideLoop: false);
        result.UnsupportedStepKeys.AddRange(nestedBody.UnsupportedStepKeys);
        result.FallbackStepKeys.AddRange(nestedBody.FallbackStepKeys);

        var inputValueExpr = StepCodegenHelper.EmitEachInputExpression(step, "input", state.Vars);
        var itemVar = $"__each_item_{loopDepth}";
        var hasItemVar = !string.IsNullOrWhiteSpace(StepCodegenHelper.EmitOutputVarKey(step, "item"));
        var hasCountVar = !string.IsNullOrWhiteSpace(StepCodegenHelper.EmitOutputVarKey(step, "count"));
        // The counter is declared outside the foreach, so two each steps at the same depth would
        // both declare __each_count_0. The group id separates them. Example: depth 0 with
        // NextGroupId 3 gives __each_count_0_3 and moves the id to 4.
        var countVar = $"__each_count_{loopDepth}_{state.NextGroupId++}";
        // The counter is declared even when no count output is bound.
        result.Lines.Add($"{indent}var {countVar} = 0L;");
        result.Lines.Add($"{indent}foreach (var {itemVar} in ctx.Flow.Each({inputValueExpr}))");
        result.Lines.Add($"{indent}{{");

        if (hasItemVar)
        {
            var loadItemStmt = StepCodegenHelper.EmitSetOutputVarStatement(step, "item", itemVar, state.Vars);
            // The helper can return null, in which case no load line is written.
            if (loadItemStmt != null)
            {
                result.Lines.Add($"{indent}    {loadItemStmt}");
            }
        }

        if (hasCountVar)
        {
            // Counted here, before the body, so that a continue in the body does not skip it.
            var loadCountStmt = StepCodegenHelper.EmitSetOutputVarStatement(step, "count", countVar + "++", state.Vars);
            if (loadCountStmt != null)
            {
                result.Lines.Add($"{indent}    {loadCountStmt}");
            }
        }

        result.Lines.AddRange(nestedBody.Lines);
        result.Lines.Add($"{indent}}}");

        if (step.DelayMs > 0)
        {
            result.Lines.Add($"{indent}ctx.Flow.DelayMs({step.DelayMs});");
        }

        return result;
    }

    private static StepListEmitResult EmitGroupStep(
        ActionStep step,
        StepCodeEmitterRegistry registry,
        string indent,
        StepEmitContext context,
        int loopDepth,
        StepEmitState state,
        bool insideLoop)
    {
        var result = new StepListEmitResult();
        // There are four shapes. Inside a loop, EmitLoopGroup keeps break and continue as real C#
        // statements. Outside a loop, a body with no early exit and no finalize is inlined. One
        // with a finalize and a literal false skipErr gets try/finally. Every other case becomes a
        // local function run by CompiledGroupSupport.Run.
        var needsFinalize = GroupStepAnalyzer.NeedsFinalize(step);
        var hasBody = step.IfSteps is { Count: > 0 };

        if (insideLoop)
        {
            EmitLoopGroup(step, registry, indent, loopDepth, state, needsFinalize, hasBody, result);
        }
        else if (!GroupStepAnalyzer.HasEarlyExit(step.IfSteps) && !needsFinalize)
        {
            // Outside a loop, a group with an empty body and no finalize produces nothing but its
            // delay.
            if (hasBody)
            {
                var body = EmitSteps(step.IfSteps, registry, indent, StepEmitContext.GroupBody, loopDepth, state);
                result.Lines.AddRange(body.Lines);
                result.UnsupportedStepKeys.AddRange(body.UnsupportedStepKeys);
                result.FallbackStepKeys.AddRange(body.FallbackStepKeys);
            }
        }
        else if (!GroupStepAnalyzer.HasEarlyExit(step.IfSteps) && needsFinalize && StepCodegenHelper.EmitInputBoolean(step, "skipErr") == "false")
        {
            EmitFinalizeOnlyGroup(step, registry, indent, loopDepth, state, hasBody, result);
        }
        else
        {
            EmitDelegateGroup(step, registry, indent, loopDepth, state, needsFinalize, hasBody, result);
        }

        if (step.DelayMs > 0)
        {
            result.Lines.Add($"{indent}ctx.Flow.DelayMs({step.DelayMs});");
        }

        return result;
    }

    private static void EmitLoopGroup(
        ActionStep step,
        StepCodeEmitterRegistry registry,
        string indent,
        int loopDepth,
        StepEmitState state,
        bool needsFinalize,
        bool hasBody,
        StepListEmitResult result)
    {
        // With no body, the finalize statements are written inline without a try.
        if (!hasBody)
        {
            if (needsFinalize)
            {
                result.Lines.AddRange(StepCodegenHelper.EmitGroupFinalizeStatements(step, indent, state.Vars));
            }

            return;
        }

        // The try/finally runs the finalize even when the body leaves by break, continue, return
        // or an exception.
        if (needsFinalize)
        {
            result.Lines.Add($"{indent}try");
            result.Lines.Add($"{indent}{{");
        }

        // The body stays at the same indent when no try is needed. Passing insideLoop true makes
        // nested break and continue target the enclosing C# loop.
        var body = EmitSteps(step.IfSteps, registry, needsFinalize ? indent + "    " : indent, StepEmitContext.GroupBody, loopDepth, state, insideLoop: true);
        result.Lines.AddRange(body.Lines);
        result.UnsupportedStepKeys.AddRange(body.UnsupportedStepKeys);
        result.FallbackStepKeys.AddRange(body.FallbackStepKeys);

        if (needsFinalize)
        {
            result.Lines.Add($"{indent}}}");
            var skipErr = StepCodegenHelper.EmitInputBoolean(step, "skipErr");
            // When skipErr is not literally false, a catch is added whose filter evaluates skipErr
            // at run time. ActionStopException is excluded, so a stop passes through the finally
            // and continues outward.
            if (skipErr != "false")
            {
                // A failing step throws; with skipErr it becomes an Error stop that the finalize resets.
                result.Lines.Add($"{indent}catch (Exception __groupError) when ({skipErr} && __groupError is not ActionStopException)");
                result.Lines.Add($"{indent}{{");
                result.Lines.Add($"{indent}    ctx.Stop(ActionStopFlag.Error, __groupError.Message);");
                result.Lines.Add($"{indent}}}");
            }

            result.Lines.Add($"{indent}finally");
            result.Lines.Add($"{indent}{{");
            result.Lines.AddRange(StepCodegenHelper.EmitGroupFinalizeStatements(step, indent + "    ", state.Vars));
            result.Lines.Add($"{indent}}}");
        }
    }

    private static void EmitFinalizeOnlyGroup(
        ActionStep step,
        StepCodeEmitterRegistry registry,
        string indent,
        int loopDepth,
        StepEmitState state,
        bool hasBody,
        StepListEmitResult result)
    {
        // With no body, the finalize is written inline.
        if (!hasBody)
        {
            result.Lines.AddRange(StepCodegenHelper.EmitGroupFinalizeStatements(step, indent, state.Vars));
            return;
        }

        // No catch is written, so a failure in the body still propagates once the finalize has
        // run.
        result.Lines.Add($"{indent}try");
        result.Lines.Add($"{indent}{{");

        var body = EmitSteps(step.IfSteps, registry, indent + "    ", StepEmitContext.GroupBody, loopDepth, state);
        result.Lines.AddRange(body.Lines);
        result.UnsupportedStepKeys.AddRange(body.UnsupportedStepKeys);
        result.FallbackStepKeys.AddRange(body.FallbackStepKeys);

        result.Lines.Add($"{indent}}}");
        result.Lines.Add($"{indent}finally");
        result.Lines.Add($"{indent}{{");
        result.Lines.AddRange(StepCodegenHelper.EmitGroupFinalizeStatements(step, indent + "    ", state.Vars));
        result.Lines.Add($"{indent}}}");
    }

    private static void EmitDelegateGroup(
        ActionStep step,
        StepCodeEmitterRegistry registry,
        string indent,
        int loopDepth,
        StepEmitState state,
        bool needsFinalize,
        bool hasBody,
        StepListEmitResult result)
    {
        var optionalArgs = StepCodegenHelper.EmitGroupRunOptionalArgs(step);
        // Each delegate group takes the next number from the shared counter (__group_0, __group_1,
        // ...), so local functions in one generated method do not collide.
        var groupFunctionName = $"__group_{state.NextGroupId++}";

        if (hasBody)
        {
            result.Lines.Add($"{indent}void {groupFunctionName}()");
            result.Lines.Add($"{indent}{{");

            var body = EmitSteps(step.IfSteps, registry, indent + "    ", StepEmitContext.GroupBody, loopDepth, state);
            result.Lines.AddRange(body.Lines);
            result.UnsupportedStepKeys.AddRange(body.UnsupportedStepKeys);
            result.FallbackStepKeys.AddRange(body.FallbackStepKeys);

            result.Lines.Add($"{indent}}}");
            // When Run returns true, the generated method returns and no later step runs.
            result.Lines.Add($"{indent}if (CompiledGroupSupport.Run(ctx, {groupFunctionName}{optionalArgs})) return;");
            return;
        }

        // With no body and no finalize, nothing is emitted; with a finalize only, an empty static
        // lambda is passed along with the same optional arguments.
        if (needsFinalize)
        {
            result.Lines.Add(
                $"{indent}if (CompiledGroupSupport.Run(ctx, static () => {{ }}{optionalArgs})) return;");
        }
    }

    private static StepListEmitResult EmitSubProgramStep(ActionStep step, string indent, StepEmitState state)
    {
        var result = new StepListEmitResult();
        result.Lines.Add(indent + StepCodegenHelper.EmitCallSubStatement(step, state.Vars));
        // If the run was asked to stop during the call, the generated method returns before the
        // isSuccess write and before any later step.
        result.Lines.Add($"{indent}if (ctx.IsShouldStopAction()) return;");
        // A call that did not stop the run succeeded; the interpreter then writes isSuccess true.
        if (StepCodegenHelper.EmitSetOutputVarStatement(step, "isSuccess", "true", state.Vars) is { } isSuccess)
        {
            result.Lines.Add(indent + isSuccess);
        }

        if (step.DelayMs > 0)
        {
            result.Lines.Add($"{indent}ctx.Flow.DelayMs({step.DelayMs});");
        }

        return result;
    }

    private static StepListEmitResult EmitBreakStep(string indent, StepEmitContext context, bool insideLoop)
    {
        // Every branch sets TerminatesSiblingSteps, so EmitSteps drops the steps that follow.
        var result = new StepListEmitResult { TerminatesSiblingSteps = true };
        if (!insideLoop)
        {
            result.Lines.Add($"{indent}ctx.Flow.Break();");
            result.Lines.Add($"{indent}return;");
            return result;
        }

        // Inside a loop, a loop body or a group body gets a plain break, and any other context
        // gets return. Example: a linear list passed insideLoop true returns from the enclosing
        // function.
        if (context == StepEmitContext.LoopBody || (context == StepEmitContext.GroupBody && insideLoop))
        {
            result.Lines.Add($"{indent}break;");
        }
        else
        {
            result.Lines.Add($"{indent}return;");
        }

        return result;
    }

    private static StepListEmitResult EmitContinueStep(string indent, StepEmitContext context, bool insideLoop)
    {
        // Follows the same rules as EmitBreakStep, with Continue and continue in place of Break
        // and break.
        var result = new StepListEmitResult { TerminatesSiblingSteps = true };
        if (!insideLoop)
        {
            result.Lines.Add($"{indent}ctx.Flow.Continue();");
            result.Lines.Add($"{indent}return;");
            return result;
        }

        if (context == StepEmitContext.LoopBody || (context == StepEmitContext.GroupBody && insideLoop))
        {
            result.Lines.Add($"{indent}continue;");
        }
        else
        {
            result.Lines.Add($"{indent}return;");
        }

        return result;
    }

    private static StepListEmitResult EmitStopStep(ActionStep step, string indent, StepEmitContext context, bool insideLoop, StepEmitState state)
    {
        var result = new StepListEmitResult { TerminatesSiblingSteps = true };
        // EmitExitCall builds the exit call from the step and the shared variable info, and this
        // line appends the semicolon.
        result.Lines.Add(indent + StepCodegenHelper.EmitExitCall(step, state.Vars) + ";");
        // A stop ends the whole program, also from inside loops (a group's finally still runs).
        result.Lines.Add($"{indent}return;");

        return result;
    }

    /// <summary>
    /// A step whose failure does not simply stop the run (stopIfFail off, isSuccess or errorMessage
    /// bound) runs through its module, which writes those outputs as the interpreter does.
    /// </summary>
    private static bool KeepsFailure(ActionStep step)
        => StepCodegenHelper.EmitInputBoolean(step, "stopIfFail", true) != "true"
           || !string.IsNullOrEmpty(StepCodegenHelper.EmitOutputVarKey(step, "isSuccess"))
           || !string.IsNullOrEmpty(StepCodegenHelper.EmitOutputVarKey(step, "errorMessage"));

    /// <summary>
    /// Key checks here and below ignore case, so "SYS:BREAK" also matches.
    /// </summary>
    private static bool IsBreakStep(string stepRunnerKey) => string.Equals(stepRunnerKey, "sys:break", StringComparison.OrdinalIgnoreCase);
    private static bool IsContinueStep(string stepRunnerKey) => string.Equals(stepRunnerKey, "sys:continue", StringComparison.OrdinalIgnoreCase);
    private static bool IsStopStep(string stepRunnerKey) => string.Equals(stepRunnerKey, "sys:stop", StringComparison.OrdinalIgnoreCase);
    private static bool IsCommentStep(string stepRunnerKey) => string.Equals(stepRunnerKey, "sys:comment", StringComparison.OrdinalIgnoreCase);

    private static StepListEmitResult EmitCommentStep(ActionStep step, string indent)
    {
        var result = new StepListEmitResult();
        // An empty comment line adds nothing to the output.
        var commentLine = StepCodegenHelper.EmitCommentLine(step);
        if (!string.IsNullOrEmpty(commentLine))
        {
            result.Lines.Add(indent + commentLine);
        }

        return result;
    }

    private static StepListEmitResult EmitInterpretiveFallback(ActionStep step, string indent)
    {
        // The runner key is recorded so that callers can see which steps still run interpreted.
        var result = new StepListEmitResult
        {
            FallbackStepKeys = [step.StepRunnerKey],
        };

        result.Lines.Add(indent + StepCodegenHelper.EmitRunStepCall(step) + ";");
        // If the step asked the run to stop, the method returns before the step's delay or any
        // later step.
        result.Lines.Add($"{indent}if (ctx.IsShouldStopAction()) return;");

        if (step.DelayMs > 0)
        {
            result.Lines.Add($"{indent}ctx.Flow.DelayMs({step.DelayMs});");
        }

        return result;
    }

    private static bool IsIfStep(string stepRunnerKey)
        => string.Equals(stepRunnerKey, "sys:if", StringComparison.OrdinalIgnoreCase);

    private static bool IsSimpleIfStep(string stepRunnerKey)
        => string.Equals(stepRunnerKey, "sys:simpleIf", StringComparison.OrdinalIgnoreCase);

    private static bool IsRepeatStep(string stepRunnerKey)
        => string.Equals(stepRunnerKey, "sys:repeat", StringComparison.OrdinalIgnoreCase);

    private static bool IsEachStep(string stepRunnerKey)
        => string.Equals(stepRunnerKey, "sys:each", StringComparison.OrdinalIgnoreCase);

    private static bool IsSubProgramStep(string stepRunnerKey)
        => string.Equals(stepRunnerKey, "sys:subprogram", StringComparison.OrdinalIgnoreCase);

    private static bool IsGroupStep(string stepRunnerKey)
        => string.Equals(stepRunnerKey, "sys:group", StringComparison.OrdinalIgnoreCase);
}
