/*
 * Gives the starting values for declared action variables and finds a declaration by key, ignoring
 * case.
 */
using System.Globalization;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Core;

internal static class ActionVarDefaults
{
    public static object? Resolve(ActionVariable variable)
    {
        ArgumentNullException.ThrowIfNull(variable);
        // A non-empty default of an Int, Decimal or Bool variable, declared or inferred from the
        // default as the compiled path infers it, is parsed (invariant culture) the way the compiled
        // path loads it, so "5" yields 5L; other types keep the raw string.
        var text = variable.DefaultValue;
        if (string.IsNullOrEmpty(text))
        {
            return ResolveEmpty(variable.Type);
        }

        return Compilation.CompiledVarTypeMapper.Resolve(variable) switch
        {
            ActionVarType.Int when long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l) => l,
            ActionVarType.Decimal when double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) => d,
            ActionVarType.Bool when bool.TryParse(text, out var b) => b,
            _ => text
        };
    }

    public static object? ResolveEmpty(ActionVarType type)
    {
        // Int maps to a long (0L) and Decimal to a double (0.0), not int or decimal. List, JSON
        // and Any types start as null, and any unlisted type falls back to an empty string.
        return type switch
        {
            ActionVarType.Bool => false,
            ActionVarType.Int => 0L,
            ActionVarType.Decimal => 0.0,
            ActionVarType.String or ActionVarType.MultilineString => string.Empty,
            ActionVarType.DateTime => DateTime.MinValue,
            ActionVarType.ListString => null,
            ActionVarType.ObjectList => null,
            ActionVarType.JsonObject or ActionVarType.Any => null,
            _ => string.Empty
        };
    }

    public static ActionVariable? FindDeclared(IXProgram program, string key)
    {
        ArgumentNullException.ThrowIfNull(program);

        if (string.IsNullOrWhiteSpace(key))
        {
            return null;
        }

        foreach (var variable in program.Variables)
        {
            // The first declaration that matches ignoring case wins, so of keys "Name" and "name"
            // only the earlier one is ever found.
            if (string.Equals(variable.Key, key, StringComparison.OrdinalIgnoreCase))
            {
                return variable;
            }
        }

        return null;
    }
}
