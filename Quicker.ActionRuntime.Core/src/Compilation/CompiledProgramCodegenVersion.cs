/*
 * Holds one constant naming the current compiled-program code generation version.
 */
namespace Quicker.ActionRuntime.Core.Compilation;

public static class CompiledProgramCodegenVersion
{
    public const int Current = 2;
}
