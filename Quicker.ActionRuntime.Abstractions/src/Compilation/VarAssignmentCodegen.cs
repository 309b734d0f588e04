/*
 * Builds the generated C# statement that stores a value in a variable. Without a hook it is
 * ctx.SetVar("key", value); while a program is generated, the generator sets SetStatementHook so
 * that declared variables are assigned to their typed fields instead, and clears it afterwards.
 */
namespace Quicker.ActionRuntime.Abstractions.Compilation;

/// <summary>
/// Emits variable assignment statements for compiled programs.
/// </summary>
public static class VarAssignmentCodegen
{
    /// <summary>Replaces the default statement when set: (varKey, valueExpression) to statement.</summary>
    public static Func<string, string, string>? SetStatementHook { get; set; }

    /// <summary>Returns a statement (ending in ';') that assigns <paramref name="valueExpression"/> to the variable.</summary>
    public static string Emit(string varKey, string valueExpression) =>
        SetStatementHook?.Invoke(varKey, valueExpression)
        ?? $"ctx.SetVar({Newtonsoft.Json.JsonConvert.ToString(varKey)}, {valueExpression});";
}
