using Quicker.ActionRuntime.Core.Modules.Flow;

namespace Quicker.ActionRuntime.Core.Compilation;

/// <summary>
/// Support helpers for generated loop steps.
/// </summary>
public static class CompiledLoopSupport
{
    public static object[] EnumerateEachInput(object? input)
    {
        return EachStepModule.ToEnumerable(input).Cast<object>().ToArray();
    }
}
