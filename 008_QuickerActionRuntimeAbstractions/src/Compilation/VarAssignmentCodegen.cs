/*
 * Builds the generated C# statement that stores a value in a variable. Without a hook it is
 * ctx.SetVar("key", value); while a program is generated, the generator sets SetStatementHook so
 * that declared variables are assigned to their typed fields instead, and clears it afterwards.
 * IsSimpleVarKey is the one rule, for the interpreter and every code generator, of when "$= x"
 * names a variable.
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

    /// <summary>A plain variable name (a letter or '_', then letters, digits or '_'): "$= name" reads that variable instead of evaluating.</summary>
    public static bool IsSimpleVarKey(string value)
        => !string.IsNullOrEmpty(value) && (char.IsLetter(value[0]) || value[0] == '_') && value.All(ch => char.IsLetterOrDigit(ch) || ch == '_');
}
