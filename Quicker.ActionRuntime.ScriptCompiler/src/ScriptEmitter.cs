/*
 * Collects indented body lines and named exports, then `Build` wraps them in `function main(ctx) {
 * ... }`, ending with a return of an export object when any exports exist. Indentation is a level
 * starting at 1. `PushIndent` and `PopIndent` should bracket nested blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Quicker.ActionRuntime.ScriptCompiler;

internal sealed class ScriptEmitter
{
    private readonly List<string> _bodyLines = new();
    /// <summary>
    /// Export names are case-insensitive, so a later export differing only in case replaces the
    /// earlier value.
    /// </summary>
    private readonly Dictionary<string, string> _exports = new(StringComparer.OrdinalIgnoreCase);

    private int _indentLevel = 1;

    public void Emit(string line)
    {
        _bodyLines.Add(new string(' ', _indentLevel * 2) + line);
    }

    public void PushIndent() => _indentLevel++;

    /// <summary>
    /// Extra pops are clamped, so the level never drops below 1.
    /// </summary>
    public void PopIndent() => _indentLevel = Math.Max(1, _indentLevel - 1);

    public void Export(string entry)
    {
        var separatorIndex = entry.IndexOf(':');
        // With no colon, or a colon at index 0, the whole entry serves as both name and key. For
        // example, ":x" is stored as ":x": ":x", while "a: b" maps a to b.
        if (separatorIndex <= 0)
        {
            _exports[entry] = entry;
            return;
        }

        var exportName = entry[..separatorIndex].Trim();
        var resultKey = entry[(separatorIndex + 1)..].Trim();
        _exports[exportName] = resultKey;
    }

    public string Build()
    {
        var builder = new StringBuilder();
        builder.AppendLine("function main(ctx) {");
        foreach (var line in _bodyLines)
        {
            // These two spaces add to Emit's indent, so a level-1 line starts with four spaces,
            // like the return line.
            builder.Append("  ").AppendLine(line);
        }

        if (_exports.Count > 0)
        {
            builder.Append("    return { ").Append(string.Join(", ", _exports.Select(pair => pair.Key + ": " + pair.Value))).AppendLine(" };");
        }

        builder.Append('}');
        return builder.ToString();
    }
}
