/*
 * Declares one program variable. A new declaration has Type Unspecified, whose compiled field type
 * is inferred from the default value text, and an empty default.
 */
namespace Quicker.ActionRuntime.Abstractions.Models;

/// <summary>
/// A variable declared by an action program or sub-program.
/// </summary>
public sealed class ActionVariable
{
    public string Key { get; set; } = "";

    public ActionVarType Type { get; set; }

    /// <summary>Default value as text; null or empty means the type's empty value.</summary>
    public string? DefaultValue { get; set; }

    /// <summary>True when the variable is returned to the caller as an output.</summary>
    public bool IsOutput { get; set; }
}
