/*
 * Checks that each sample action package loads, compiles to script and yields a non-empty C#
 * runner body, and records every problem as a text issue. VerifyManifest resolves each manifest
 * entry's file path and passes it to VerifyFile, which loads the package, declares its variables,
 * compiles it, transpiles the JavaScript when no C# was produced, and extracts the runner body.
 * Issues and the Ok flag are tracked separately: compiler warnings are listed but do not fail a
 * sample, while unsupported steps, a transpile error or an empty body for a program with steps do.
 * An exception inside the load and compile block becomes a failed result instead of propagating.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Integration.Wire;
using Quicker.ActionRuntime.ScriptCompiler;
using System;
using System.Collections.Generic;
using System.IO;

namespace Quicker.ActionRuntime.Integration.Verify;

/// <summary>Compiles sample action packages to verify real (non-empty) runner bodies (P2).</summary>
public static class CompilerSampleVerifier
{
    public static CompilerSampleVerifyResult VerifyFile(string id, string filePath)
    {
        List<string> issues = [];
        // A missing or blank path fails at once with a single issue and no loader call; the
        // message echoes the path as given, which may be empty.
        if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
        {
            issues.Add($"Sample file not found: {filePath}");
            return new CompilerSampleVerifyResult { Id = id, Ok = false, Issues = issues };
        }

        try
        {
            ActionExecutionPackage package = ActionExecutionPackageLoader.LoadFromFile(filePath);
            if (package.Program == null)
            {
                issues.Add("Package is missing Program.");
                return new CompilerSampleVerifyResult { Id = id, Ok = false, Issues = issues };
            }

            // A program with only subprograms passes this gate, and it is also exempt from the
            // empty-body check below, which looks only at top-level steps.
            if (!HasExecutableContent(package.Program))
            {
                issues.Add("Program has no steps or subprograms.");
                return new CompilerSampleVerifyResult { Id = id, Ok = false, Issues = issues };
            }

            ProgramVariableHelper.EnsureVariablesDeclared(package.Program);
            ScriptCompileResult compiled = new ActionToScriptCompiler().Compile(package.Program);

            foreach (string warning in compiled.Warnings)
            {
                issues.Add($"warning: {warning}");
            }

            foreach (UnsupportedStepInfo unsupported in compiled.UnsupportedSteps)
            {
                issues.Add($"unsupported step {unsupported.StepIndex} '{unsupported.StepRunnerKey}' {unsupported.Note}");
            }

            string? transpileError = null;
            string? csharp = compiled.CSharpScript;
            // C# produced by the compiler is used first; the JavaScript script is transpiled only
            // when CSharpScript is null, so transpileError stays null on the direct C# path.
            if (csharp == null
                && !JavaScriptToCSharpTranspiler.TryTranspile(compiled.Script, out csharp, out transpileError))
            {
                issues.Add(transpileError ?? "JavaScript could not be transpiled to C#.");
            }

            string runnerBody = CSharpScriptRunnerBuilder.ExtractRunnerBody(csharp);
            // The body check applies only when the program has top-level steps.
            if (HasExecutableSteps(package.Program)
                && IsEmptyRunnerBody(runnerBody))
            {
                issues.Add($"Runner body is empty for non-empty program: {runnerBody}");
            }

            // Ok repeats the failing conditions but leaves out warnings: two warnings and no
            // unsupported steps give Ok true with two issues listed.
            bool compileHasIssues = compiled.UnsupportedSteps.Count > 0
                || transpileError != null
                || (HasExecutableSteps(package.Program) && IsEmptyRunnerBody(runnerBody));
            return new CompilerSampleVerifyResult
            {
                Id = id,
                Ok = !compileHasIssues,
                Issues = issues,
            };
        }
        catch (Exception ex)
        {
            // Issues gathered before the throw are kept, and the exception message is appended
            // after them.
            issues.Add(ex.Message);
            return new CompilerSampleVerifyResult { Id = id, Ok = false, Issues = issues };
        }
    }

    public static IReadOnlyList<CompilerSampleVerifyResult> VerifyManifest(
        CompilerSampleManifest manifest,
        string? manifestDirectory = null,
        string? repoRoot = null)
    {
        ArgumentNullException.ThrowIfNull(manifest);
        List<CompilerSampleVerifyResult> results = [];
        foreach (CompilerSampleEntry entry in manifest.Samples)
        {
            // Each entry is resolved against the manifest directory and repo root; results keep
            // manifest order, one per entry, duplicates included.
            string path = CompilerVerifySamplePaths.ResolveSampleFile(
                entry.File,
                manifestDirectory,
                repoRoot);

            results.Add(VerifyFile(entry.Id, path));
        }

        return results;
    }

    private static bool HasExecutableSteps(XAction program) =>
        program.Steps is { Count: > 0 };

    private static bool HasExecutableContent(XAction program) =>
        HasExecutableSteps(program) || program.SubPrograms is { Count: > 0 };

    /// <summary>
    /// Empty means blank text or exactly one of the two placeholder strings, compared
    /// case-sensitively.
    /// </summary>
    private static bool IsEmptyRunnerBody(string runnerBody) =>
        string.IsNullOrWhiteSpace(runnerBody)
        || runnerBody.Equals("(no statements)", StringComparison.Ordinal)
        || runnerBody.Equals("(no C# output)", StringComparison.Ordinal);
}
