/*
 * Input and output of compiling a step list into a C# program: the request names the steps, the
 * declared variables and the generated type; the result carries the runner that executes the
 * compiled program, the generated source and assembly, the steps left to the interpreter, and the
 * compiler's diagnostics when it failed.
 */
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Abstractions.Compilation;

/// <summary>
/// What to compile.
/// </summary>
public sealed class ProgramCompileRequest
{
    public IList<ActionStep> Steps { get; init; } = new List<ActionStep>();

    /// <summary>Declared variables; each gets a typed field in the generated program.</summary>
    public IList<ActionVariable>? Variables { get; init; }

    /// <summary>Name of the generated class; null lets the compiler choose.</summary>
    public string? TypeName { get; init; }
}

/// <summary>
/// Outcome of a compilation.
/// </summary>
public sealed class ProgramCompilationResult
{
    public bool IsSuccess { get; init; }

    /// <summary>Runs the compiled program; null when compilation failed.</summary>
    public ICompiledProgramRunner? Runner { get; init; }

    public string? SourceCode { get; init; }

    public byte[]? AssemblyBytes { get; init; }

    /// <summary>Full name of the generated class.</summary>
    public string? CompiledTypeName { get; init; }

    /// <summary>Step keys the generated code hands back to the interpreter.</summary>
    public IReadOnlyList<string> UnsupportedStepKeys { get; init; } = Array.Empty<string>();

    public IReadOnlyList<string> Diagnostics { get; init; } = Array.Empty<string>();
}

/// <summary>
/// Executes a compiled program against a runtime context.
/// </summary>
public interface ICompiledProgramRunner
{
    void Execute(IRuntimeContext context);
}

/// <summary>
/// Emits the C# statements that perform one kind of step in a compiled program.
/// </summary>
public interface IStepCodeEmitter
{
    string StepRunnerKey { get; }

    /// <summary>Statements of the step; they may use the locals <c>ctx</c> (the context) and <c>v</c> (typed variables).</summary>
    IReadOnlyList<string> EmitStatements(ActionStep step);
}
