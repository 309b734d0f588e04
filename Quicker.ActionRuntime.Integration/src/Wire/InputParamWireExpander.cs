/*
 * Reads the binding marker of a wire input-param key. A key may end in ":var" (the value is a
 * variable name, the legacy scalar form of a variable reference) or ":file" (the value is a file
 * path); any other key binds a plain value. The marker is matched ignoring case, and the name
 * before it is returned trimmed.
 */
namespace Quicker.ActionRuntime.Integration.Wire;

/// <summary>Parses wire <c>inputParams</c> keys such as <c>"list:var"</c> into the param name and its binding.</summary>
public static class InputParamWireExpander
{
    public enum WireBindKind
    {
        /// <summary>The value is literal text or an expression.</summary>
        Value,

        /// <summary>The value names a variable.</summary>
        Var,

        /// <summary>The value is a file path.</summary>
        File,
    }

    private const string VarSuffix = ":var";

    private const string FileSuffix = ":file";

    /// <summary>For example <c>"list:var"</c> gives (<c>"list"</c>, Var) and <c>"separator"</c> gives (<c>"separator"</c>, Value).</summary>
    public static (string Name, WireBindKind Kind) ParseWireParamKey(string key)
    {
        if (key.EndsWith(VarSuffix, StringComparison.OrdinalIgnoreCase))
        {
            return (key[..^VarSuffix.Length].Trim(), WireBindKind.Var);
        }

        if (key.EndsWith(FileSuffix, StringComparison.OrdinalIgnoreCase))
        {
            return (key[..^FileSuffix.Length].Trim(), WireBindKind.File);
        }

        return (key.Trim(), WireBindKind.Value);
    }
}
