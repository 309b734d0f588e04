/*
 * Creates step parameter objects by reflection. TParams needs a public constructor taking
 * (ActionStep, IRuntimeContext), or Activator throws MissingMethodException.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Core;

public static class RuntimeStepParamsFactory
{
    public static TParams Create<TParams>(ActionStep step, IRuntimeContext context)
        where TParams : RuntimeStepParams
    {
        return (TParams)Activator.CreateInstance(typeof(TParams), step, context)!;
    }
}
