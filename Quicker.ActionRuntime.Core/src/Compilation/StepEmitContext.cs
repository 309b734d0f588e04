/*
 * Names the emit contexts of a step: linear, loop body, group body.
 */
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core.Operations;

namespace Quicker.ActionRuntime.Core.Compilation;

internal enum StepEmitContext
{
    Linear,
    LoopBody,
    GroupBody,
}
