/*
 * Turns compiled programs into sample package files and records them in a sample manifest.
 * BuildSampleId picks an id made of lowercase ASCII letters, digits and dashes. WritePackageFile
 * wraps the program JSON in a package object saved under that id, and MergeManifestEntries folds
 * new entries into the manifest on disk. It rewrites the manifest sorted by id, with paths
 * relative to the manifest's folder. Ids are matched ignoring case when merging, so a new entry
 * replaces an older one with the same id.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Quicker.ActionRuntime.Integration.Verify;

/// <summary>Writes compiler-captured action packages into a QKRPC verify directory for P2.</summary>
public static class CompilerVerifyManifestWriter
{
    public const string QkrpcManifestFileName = "manifest.qkrpc.json";

    public const string ActionsSubDirectory = "actions";

    /// <summary>
    /// Falls back in order: preferred id, then a title that sanitizes to at least three characters,
    /// then the action id. Example: title "Hi!" sanitizes to "hi", which is too short, so action id
    /// "ab12-cd34-ef" gives "action-ab12cd34".
    /// </summary>
    public static string BuildSampleId(string? preferredId, string? actionTitle, string actionId)
    {
        if (!string.IsNullOrWhiteSpace(preferredId))
        {
            return SanitizeSampleId(preferredId);
        }

        if (!string.IsNullOrWhiteSpace(actionTitle))
        {
            string fromTitle = SanitizeSampleId(actionTitle);
            // A title made only of non-ASCII characters sanitizes to an empty string and so falls
            // through to the action id.
            if (fromTitle.Length >= 3)
            {
                return fromTitle.Length > 48 ? fromTitle[..48].TrimEnd('-') : fromTitle;
            }
        }

        // An action id shorter than eight characters after removing dashes is used whole, and this
        // branch does not lowercase it.
        string compact = actionId.Replace("-", string.Empty, StringComparison.Ordinal);
        return "action-" + compact[..Math.Min(8, compact.Length)];
    }

    public static string SanitizeSampleId(string value)
    {
        // Throws for null or whitespace, so BuildSampleId calls it only after its own blank
        // checks.
        ArgumentException.ThrowIfNullOrWhiteSpace(value);
        StringBuilder builder = new(value.Length);
        bool fromDash = false;
        string trimmed = value.Trim().ToLowerInvariant();
        // Each run of characters that are not ASCII letters or digits collapses to one dash, and
        // no dash is written before the first kept character; "  My Action #2!" becomes
        // "my-action-2".
        foreach (char ch in trimmed)
        {
            if (char.IsAsciiLetterOrDigit(ch))
            {
                builder.Append(ch);
                fromDash = false;
            }
            else if (!fromDash && builder.Length > 0)
            {
                builder.Append('-');
                fromDash = true;
            }
        }

        // Trailing dashes come from separators at the end of the input.
        while (builder.Length > 0 && builder[builder.Length - 1] == '-')
        {
            builder.Length--;
        }

        // Cutting at 48 can leave a dash at the end, so it is trimmed again.
        if (builder.Length > 48)
        {
            return builder.ToString()[..48].TrimEnd('-');
        }

        return builder.ToString();
    }

    public static string WritePackageFile(
        string actionsDirectory,
        string sampleId,
        string actionId,
        string? actionTitle,
        string compiledProgramJson)
    {
        Directory.CreateDirectory(actionsDirectory);
        // Parsed before the file is written, so malformed JSON throws with no file created, though
        // the directory may already exist.
        JToken programToken = JToken.Parse(compiledProgramJson);
        JObject package = new()
        {
            ["executionId"] = $"verify-{sampleId}",
            ["actionId"] = actionId,
            ["program"] = programToken,
        };

        if (!string.IsNullOrWhiteSpace(actionTitle))
        {
            package["actionTitle"] = actionTitle;
        }

        // A file for the same id is overwritten.
        string fileName = sampleId + ".json";
        string filePath = Path.Combine(actionsDirectory, fileName);
        File.WriteAllText(filePath, package.ToString(Formatting.Indented), Encoding.UTF8);
        return filePath;
    }

    public static CompilerSampleManifest MergeManifestEntries(
        string manifestPath,
        IEnumerable<CompilerSampleEntry> entries)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(manifestPath);
        ArgumentNullException.ThrowIfNull(entries);

        // Computed once so every entry path can be made relative to the manifest's folder.
        string manifestDirectory = Path.GetDirectoryName(Path.GetFullPath(manifestPath)) ?? throw new InvalidOperationException("Invalid manifest path.");
        CompilerSampleManifest manifest;
        if (File.Exists(manifestPath))
        {
            manifest = JsonConvert.DeserializeObject<CompilerSampleManifest>(File.ReadAllText(manifestPath))
                ?? new CompilerSampleManifest();
        }
        else
        {
            manifest = new CompilerSampleManifest();
        }

        // ToDictionary throws if the existing manifest already holds two ids that differ only by
        // case.
        Dictionary<string, CompilerSampleEntry> byId = manifest.Samples.ToDictionary(
            sample => sample.Id,
            StringComparer.OrdinalIgnoreCase);

        foreach (CompilerSampleEntry entry in entries)
        {
            // Relative entry files are resolved against the current working directory, then
            // rewritten relative to the manifest with forward slashes on any OS.
            string relativePath = Path.GetRelativePath(manifestDirectory, Path.GetFullPath(entry.File)).Replace('\\', '/');
            // The new entry, with its own id casing, replaces any existing entry whose id matches
            // ignoring case.
            byId[entry.Id] = new CompilerSampleEntry { Id = entry.Id, File = relativePath };
        }

        CompilerSampleManifest merged = new()
        {
            Samples = byId.Values
                .OrderBy(sample => sample.Id, StringComparer.OrdinalIgnoreCase)
                .ToList(),
        };

        // The whole manifest is rewritten with a trailing newline; entries not passed in this call
        // are kept.
        File.WriteAllText(manifestPath, JsonConvert.SerializeObject(merged, Formatting.Indented) + Environment.NewLine, Encoding.UTF8);
        return merged;
    }
}
