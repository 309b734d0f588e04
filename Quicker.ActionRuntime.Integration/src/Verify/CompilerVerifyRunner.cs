/*
 * Runs a verification for one tier and folds the results into a single report. The tier is parsed
 * first. P0, P1 and P3 run the test project through dotnet test with a tier-specific filter. Any
 * tier given a samples path also compiles the manifest's samples and gains a +P2 suffix. Test and
 * sample failures both clear Passed. Setup problems (bad tier, no test project, missing manifest,
 * P2 without samples) return early through Failed, with the message as the only failed-test entry.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quicker.ActionRuntime.Integration.Verify;

/// <summary>Runs regression tests and optional P2 case compile checks.</summary>
public static class CompilerVerifyRunner
{
    public static CompilerVerifyReport Run(CompilerVerifyOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);

        // An invalid tier stops the run before any test or sample work.
        if (!CompilerVerifyTiers.TryParse(options.Tier, out string tier, out string? tierError))
        {
            return Failed(tier, tierError ?? "Invalid tier.", null);
        }

        List<string> failedTests = [];
        List<CompilerSampleVerifyResult> sampleResults = [];
        string? testSummary = null;
        bool testsPassed = true;

        // This root is used to find the test project; when samples are checked it is looked up
        // again from the manifest's folder.
        string repoRoot = options.RepoRoot ?? CompilerVerifySamplePaths.FindRepoRoot();

        // P2 on its own skips dotnet test and relies on samples alone.
        if (tier is "P0" or "P1" or "P3")
        {
            string? testsProject = options.TestsProjectPath
                ?? DotNetTestRunner.FindTestsProjectPath(repoRoot);
            // Without an explicit path only the default lookup is tried, and a null result ends
            // the run before any samples are checked.
            if (testsProject == null)
            {
                return Failed(tier, "Could not locate Quicker.ActionRuntime.Tests.csproj. Set ACTION_RUNTIME_TESTS_PROJECT or use --tests-project.", "Run from repo root or pass --tests-project <path>.");
            }

            string? filter = CompilerVerifyTiers.GetTestFilter(tier);
            DotNetTestRunner.RunResult testResult = DotNetTestRunner.Run(
                testsProject,
                filter,
                options.TestTimeoutMs);

            // Taken whether or not tests pass, so any run that executed tests carries a summary
            // line.
            testSummary = SummarizeTestOutput(testResult.Output);
            if (!testResult.Passed)
            {
                testsPassed = false;
                failedTests.AddRange(ParseFailedTests(testResult.Output));
                // Output with no recognizable failure lines still yields one entry, so a failed
                // test run never reports an empty FailedTests.
                if (failedTests.Count == 0)
                {
                    failedTests.Add($"dotnet test exited with code {testResult.ExitCode}");
                }
            }
        }

        if (!string.IsNullOrWhiteSpace(options.SamplesPath))
        {
            // If resolving returns null, the raw option value is used as the manifest path.
            string manifestPath = CompilerVerifySamplePaths.ResolveManifestPath(options.SamplesPath)
                ?? options.SamplesPath;
            if (!System.IO.File.Exists(manifestPath))
            {
                return Failed(tier, $"Sample manifest not found: {manifestPath}", "Pass --samples default from ActionRuntime repo root, or --samples <path/to/manifest.json>.");
            }

            string manifestDirectory = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(manifestPath))!;
            // An explicit RepoRoot still wins; otherwise the root search starts from the
            // manifest's folder.
            repoRoot = options.RepoRoot ?? CompilerVerifySamplePaths.FindRepoRoot(manifestDirectory);

            CompilerSampleManifest manifest = LoadSampleManifest(manifestPath);
            sampleResults.AddRange(CompilerSampleVerifier.VerifyManifest(manifest, manifestDirectory, repoRoot));
            // A single bad sample fails the whole report.
            if (sampleResults.Any(sample => !sample.Ok))
            {
                testsPassed = false;
            }

            // Example: tier P1 with samples is reported as "P1+P2", while P2 stays "P2".
            tier = tier == "P2" ? "P2" : tier + "+P2";
        }
        else if (tier == "P2")
        {
            return Failed(tier, "P2 requires --samples <manifest.json>.", null);
        }

        return new CompilerVerifyReport
        {
            Tier = tier,
            Passed = testsPassed,
            FailedTests = failedTests,
            CompileSamples = sampleResults,
            TestSummary = testSummary,
            SuggestedFix = testsPassed ? null : BuildSuggestedFix(failedTests, sampleResults),
        };
    }

    /// <summary>
    /// The hint defaults to the message itself, so every early failure carries one.
    /// </summary>
    private static CompilerVerifyReport Failed(string tier, string message, string? suggestedFix = null) =>
        new()
        {
            Tier = tier,
            Passed = false,
            FailedTests = new[] { message },
            SuggestedFix = suggestedFix ?? message,
        };

    private static CompilerSampleManifest LoadSampleManifest(string path)
    {
        string json = System.IO.File.ReadAllText(path);
        JToken root = JToken.Parse(json);
        // Accepts either a bare array of entries or an object with a Samples property; a null
        // result from either path becomes an empty manifest.
        if (root is JArray array)
        {
            return new CompilerSampleManifest
            {
                Samples = array.ToObject<List<CompilerSampleEntry>>() ?? new List<CompilerSampleEntry>(),
            };
        }

        return JsonConvert.DeserializeObject<CompilerSampleManifest>(json) ?? new CompilerSampleManifest();
    }

    private static string SummarizeTestOutput(string output)
    {
        // Blank lines are dropped, so the fallback is the last non-blank line.
        string[] lines = output.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // Scans from the end so the final summary line wins over earlier lines with the same
        // markers.
        foreach (string line in Enumerable.Reverse(lines))
        {
            if (line.Contains("已通过", StringComparison.Ordinal)
                || line.Contains("Passed!", StringComparison.Ordinal)
                || line.Contains("失败", StringComparison.Ordinal)
                || line.Contains("Failed!", StringComparison.Ordinal))
            {
                return line;
            }
        }

        return lines.Length > 0 ? lines[^1] : "(no test output)";
    }

    private static IEnumerable<string> ParseFailedTests(string output)
    {
        // Only lines that begin with one of the two failure prefixes, trailing space included,
        // count; each is returned trimmed but otherwise whole.
        string[] lines = output.Split('\n', StringSplitOptions.None);
        foreach (string line in lines)
        {
            string trimmed = line.Trim();
            if (trimmed.StartsWith("失败 ", StringComparison.Ordinal)
                || trimmed.StartsWith("Failed ", StringComparison.Ordinal))
            {
                yield return trimmed;
            }
        }
    }

    private static string? BuildSuggestedFix(
        IReadOnlyList<string> failedTests,
        IReadOnlyList<CompilerSampleVerifyResult> samples)
    {
        // Failing tests take precedence, so sample issues are described only when no test failed.
        if (failedTests.Count > 0)
        {
            return "Fix failing dotnet test cases listed in failedTests, then re-run compile-verify.";
        }

        CompilerSampleVerifyResult? firstBadSample = samples.FirstOrDefault(sample => !sample.Ok);
        if (firstBadSample != null)
        {
            // Only the first failing sample is named, with its issues joined by semicolons.
            return $"Fix compile issues for sample '{firstBadSample.Id}': {string.Join("; ", firstBadSample.Issues)}";
        }

        return null;
    }
}
