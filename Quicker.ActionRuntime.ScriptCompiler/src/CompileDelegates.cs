/*
 * Delegate types for compiling action steps: a lowering handler receives a step, its compile
 * context, and a callback for compiling child steps.
 */
using System.Collections.Generic;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.ScriptCompiler;

internal delegate void CompileChildrenHandler(IList<ActionStep> steps);

internal delegate bool StepLoweringHandler(
    ActionStep step,
    CompileContext context,
    CompileChildrenHandler compileChildren);
