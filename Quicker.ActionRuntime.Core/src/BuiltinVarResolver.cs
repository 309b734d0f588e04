/*
 * Resolves the two reserved variable keys, ignoring case: the input parameter and the clipboard
 * text.
 */
using Quicker.ActionRuntime.Abstractions;

namespace Quicker.ActionRuntime.Core;

internal static class BuiltinVarResolver
{
    public static object? TryResolve(IRuntimeContext context, string key)
    {
        ArgumentNullException.ThrowIfNull(context);

        if (key.Equals("quicker_in_param", StringComparison.OrdinalIgnoreCase))
        {
            return context.InputParam;
        }

        if (key.Equals("[cliptext]", StringComparison.OrdinalIgnoreCase))
        {
            return context.HostServices.TryGetClipboardText() ?? string.Empty;
        }

        // Null is returned both for unknown keys and for an input parameter that is itself null,
        // so callers use IsBuiltin to tell these apart.
        return null;
    }

    public static bool IsBuiltin(string key)
        => key.Equals("quicker_in_param", StringComparison.OrdinalIgnoreCase)
           || key.Equals("[cliptext]", StringComparison.OrdinalIgnoreCase);
}
