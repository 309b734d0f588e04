/*
 * An action program and its sub-programs. Both are IXProgram: declared variables, top-level
 * steps and nested sub-programs, each list empty (not null) when new. A sub-program adds the name
 * by which sub-program steps call it.
 */
namespace Quicker.ActionRuntime.Abstractions.Models;

/// <summary>
/// Common shape of an action program and a sub-program.
/// </summary>
public interface IXProgram
{
    IList<ActionVariable> Variables { get; }

    IList<ActionStep> Steps { get; }

    IList<SubProgram> SubPrograms { get; }
}

/// <summary>
/// An action program (the root of an action definition).
/// </summary>
public sealed class XAction : IXProgram
{
    public IList<ActionVariable> Variables { get; set; } = new List<ActionVariable>();

    public IList<ActionStep> Steps { get; set; } = new List<ActionStep>();

    public IList<SubProgram> SubPrograms { get; set; } = new List<SubProgram>();
}

/// <summary>
/// A named sub-program, found by name from its own and enclosing programs.
/// </summary>
public sealed class SubProgram : IXProgram
{
    public string? Name { get; set; }

    public IList<ActionVariable> Variables { get; set; } = new List<ActionVariable>();

    public IList<ActionStep> Steps { get; set; } = new List<ActionStep>();

    public IList<SubProgram> SubPrograms { get; set; } = new List<SubProgram>();
}
