using Quicker.ActionRuntime.Abstractions;

namespace Quicker.ActionRuntime.Core;

/// <summary>
/// Exposes the input and variables of the current runtime context.
/// </summary>
public sealed class RuntimeExpressionContext
{
    private readonly IRuntimeContext _context;

    public RuntimeExpressionContext(IRuntimeContext context)
    {
        _context = context;
    }

    public string Input => _context.InputParam;

    public object? GetVariable(string name) => _context.GetVar(name);
}
