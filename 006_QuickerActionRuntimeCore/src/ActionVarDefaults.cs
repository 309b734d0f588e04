/*
 * Gives the starting values for declared action variables and finds a declaration by key, ignoring
 * case.
 */
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Core;

internal static class ActionVarDefaults
{
    public static object? Resolve(ActionVariable variable)
    {
        ArgumentNullException.ThrowIfNull(variable);
        // A non-empty default is returned as the raw string with no conversion. An Int variable
        // with default "5" yields the string "5", while an empty default yields 0L.
        return string.IsNullOrEmpty(variable.DefaultValue)
            ? ResolveEmpty(variable.Type)
            : variable.DefaultValue;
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
