/*
 * Maps step runner keys to modules, ignoring case, and the engines use it to find the module that
 * runs each step. Register rejects duplicate keys, so "A" and "a" count as the same key.
 * RegisterRange stops at the first duplicate and keeps the modules added before it. Get returns
 * null for a null, empty or unknown key. RegisteredKeys returns a snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quicker.ActionRuntime.Abstractions;

namespace Quicker.ActionRuntime.Core;

public sealed class ModuleRegistry
{
    private readonly Dictionary<string, IStepModule> _modules = new(StringComparer.OrdinalIgnoreCase);

    public void Register(IStepModule module)
    {
        ArgumentNullException.ThrowIfNull(module);
        if (!_modules.TryAdd(module.StepRunnerKey, module))
        {
            throw new InvalidOperationException($"Duplicate step module key: {module.StepRunnerKey}");
        }
    }

    public void RegisterRange(IEnumerable<IStepModule> modules)
    {
        foreach (var module in modules)
        {
            Register(module);
        }
    }

    public IStepModule? Get(string? stepRunnerKey)
    {
        if (string.IsNullOrEmpty(stepRunnerKey))
        {
            return null;
        }

        _modules.TryGetValue(stepRunnerKey, out var module);
        return module;
    }

    public IReadOnlyCollection<string> RegisteredKeys => _modules.Keys.ToList();
}
