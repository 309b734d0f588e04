/*
 * Keeps every log entry in memory in the order it was appended and passes each one to an optional
 * sink at the same moment.
 */
using System.Collections.Generic;
using System.Text.Json;
using Quicker.ActionRuntime.Abstractions;

namespace Quicker.ActionRuntime.Core;

internal sealed class RuntimeLogger : IRuntimeLogger
{
    private readonly List<RuntimeLogEntry> _entries = new();
    private readonly Action<RuntimeLogEntry>? _sink;

    public RuntimeLogger(Action<RuntimeLogEntry>? sink = null)
    {
        _sink = sink;
    }

    /// <summary>
    /// Exposes the live list, not a copy, so callers that need a snapshot must copy it.
    /// </summary>
    public IReadOnlyList<RuntimeLogEntry> Entries => _entries;

    public void Info(string message) => Append(RuntimeLogLevel.Info, message);
    public void Warning(string message) => Append(RuntimeLogLevel.Warning, message);
    public void Error(string message) => Append(RuntimeLogLevel.Error, message);

    private void Append(RuntimeLogLevel level, string message)
    {
        var entry = new RuntimeLogEntry
        {
            Level = level,
            Message = message
        };
        _entries.Add(entry);
        // The sink runs synchronously after the entry is stored. If the sink throws, the entry is
        // already recorded and the exception reaches whoever logged.
        _sink?.Invoke(entry);
    }
}
