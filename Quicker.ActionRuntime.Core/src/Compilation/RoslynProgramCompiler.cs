/*
 * Turns generated C# source into a runnable program loaded in memory. Compile calls
 * TryEmitAssembly, which compiles the source against the referenced assemblies. It then calls
 * TryCreateRunner, which loads the bytes, creates the named type and binds its
 * Execute(IRuntimeContext) method. A failure in either step returns a result that carries only
 * diagnostics. Success returns the runner together with the source and the assembly bytes. Both
 * Try methods are internal, so emitting and loading can also be called separately.
 */
using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Emit;
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Compilation;

namespace Quicker.ActionRuntime.Core.Compilation;

/// <summary>
/// Compiles runtime source to an in-memory <see cref="ICompiledProgramRunner" />.
/// </summary>
internal static class RoslynProgramCompiler
{
    public static ProgramCompilationResult Compile(string sourceCode, string fullTypeName)
    {
        if (!TryEmitAssembly(sourceCode, out var assemblyBytes, out var emitDiagnostics))
        {
            return Failed(emitDiagnostics);
        }

        if (!TryCreateRunner(assemblyBytes, fullTypeName, out var runner, out var error))
        {
            // TryCreateRunner sets error on each false return, so this fallback text only covers
            // the nullable signature.
            return Failed(new[] { error ?? $"Failed to load runner for {fullTypeName}" });
        }

        return new ProgramCompilationResult
        {
            IsSuccess = true,
            Runner = runner,
            SourceCode = sourceCode,
            AssemblyBytes = assemblyBytes
        };
    }

    internal static bool TryEmitAssembly(
        string sourceCode,
        out byte[] assemblyBytes,
        out IReadOnlyList<string> diagnostics)
    {
        // The outputs are set first, so every return leaves them non-null.
        assemblyBytes = Array.Empty<byte>();
        diagnostics = Array.Empty<string>();
        // Empty or whitespace-only source fails here, before any parsing or reference collection.
        if (string.IsNullOrWhiteSpace(sourceCode))
        {
            diagnostics = new[] { "Source code is empty." };
            return false;
        }

        var syntaxTree = CSharpSyntaxTree.ParseText(sourceCode);
        var references = CollectMetadataReferences();
        var compilation = CSharpCompilation.Create(
                $"Quicker.ActionRuntime.Generated.{Guid.NewGuid():N}",
                syntaxTrees: new[] { syntaxTree },
                references: references,
                options: new CSharpCompilationOptions(
                    OutputKind.DynamicallyLinkedLibrary,
                    optimizationLevel: OptimizationLevel.Release,
                    platform: Platform.AnyCpu));

        using var assemblyStream = new MemoryStream();
        using var pdbStream = new MemoryStream();
        var emitResult = compilation.Emit(assemblyStream, pdbStream);
        if (!emitResult.Success)
        {
            // Only diagnostics of error severity are reported. Warnings don't stop emission and
            // are dropped.
            diagnostics = emitResult.Diagnostics
                .Where(diagnostic => diagnostic.Severity >= DiagnosticSeverity.Error)
                .Select(diagnostic => diagnostic.ToString())
                .ToList();
            return false;
        }

        assemblyBytes = assemblyStream.ToArray();
        return true;
    }

    internal static bool TryCreateRunner(
        byte[] assemblyBytes,
        string fullTypeName,
        out ICompiledProgramRunner? runner,
        out string? error)
    {
        runner = null;
        error = null;
        // Empty bytes are rejected before loading. Below, only a malformed image is caught, and
        // other load exceptions propagate to the caller.
        if (assemblyBytes.Length == 0)
        {
            error = "Assembly bytes are empty.";
            return false;
        }

        Assembly assembly;
        try
        {
            assembly = Assembly.Load(assemblyBytes);
        }
        catch (BadImageFormatException ex)
        {
            error = ex.Message;
            return false;
        }

        var type = assembly.GetType(fullTypeName, throwOnError: false);
        if (type == null)
        {
            error = $"Compiled type not found: {fullTypeName}";
            return false;
        }

        // Activator.CreateInstance needs a public parameterless constructor and throws, rather
        // than returning null, when there is none.
        var instance = Activator.CreateInstance(type);
        if (instance == null)
        {
            error = $"Failed to create compiled type instance: {fullTypeName}";
            return false;
        }

        // With an exact parameter list, GetMethod matches only a public method that takes a single
        // IRuntimeContext.
        var executeMethod = type.GetMethod("Execute", new[] { typeof(IRuntimeContext) });
        if (executeMethod == null)
        {
            error = $"Execute(IRuntimeContext) not found on {fullTypeName}";
            return false;
        }

        runner = new ReflectionCompiledProgramRunner(instance, executeMethod);
        return true;
    }

    private static IReadOnlyList<MetadataReference> CollectMetadataReferences()
    {
        // A case-insensitive set drops a file listed twice, since the assemblies added explicitly
        // may also appear in the trusted list.
        var paths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        void AddAssembly(Assembly assembly)
        {
            // Assemblies loaded from bytes or bundled into a single file have an empty Location
            // and cannot be referenced by path, so they are skipped.
            if (!string.IsNullOrEmpty(assembly.Location))
            {
                paths.Add(assembly.Location);
            }
        }

        AddAssembly(typeof(object).Assembly);
        AddAssembly(typeof(System.Linq.Enumerable).Assembly);
        AddAssembly(typeof(System.Collections.Generic.List<>).Assembly);
        AddAssembly(typeof(IRuntimeContext).Assembly);
        AddAssembly(typeof(ProgramCompilationResult).Assembly);
        AddAssembly(Assembly.GetExecutingAssembly());

        // On .NET the host supplies this list of assembly paths. Where it is absent, only the
        // explicitly added assemblies are referenced.
        if (AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES") is string trustedAssemblies)
        {
            // Path.PathSeparator is ';' on Windows and ':' elsewhere, matching how the host joins
            // the list.
            var separator = Path.PathSeparator;
            foreach (var path in trustedAssemblies.Split(separator, StringSplitOptions.RemoveEmptyEntries))
            {
                if (File.Exists(path))
                {
                    paths.Add(path);
                }
            }
        }

        return paths
            .Select(path => (MetadataReference)MetadataReference.CreateFromFile(path))
            .ToList();
    }

    private static ProgramCompilationResult Failed(IReadOnlyList<string> diagnostics) => new()
    {
        IsSuccess = false,
        Diagnostics = diagnostics
    };
}
