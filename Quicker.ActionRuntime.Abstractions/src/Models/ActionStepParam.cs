/*
 * Binds one step input either to a variable (VarKey) or to a literal text (Value). Value text may
 * carry the "$=" expression prefix or the "$$" interpolation prefix; readers give VarKey precedence
 * when both are set.
 */
namespace Quicker.ActionRuntime.Abstractions.Models;

/// <summary>
/// Input binding of a step parameter.
/// </summary>
public sealed class ActionStepParam
{
    /// <summary>Name of the variable whose value is the input; null or empty when a literal is used.</summary>
    public string? VarKey { get; set; }

    /// <summary>Literal or expression text used when no variable is bound.</summary>
    public string? Value { get; set; }
}
