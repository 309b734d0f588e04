/*
 * Decides which C# type a compiled variable gets and the conversion text placed around values read
 * into or assigned to it. Resolve picks the declared type, or infers one from the default value
 * text. GetSpec turns that type into a field type name and an assignment pattern. FormatLoadRhs
 * and FormatAssignRhs wrap an expression string in the matching conversion. Types without an entry
 * fall back to object? with no conversion.
 */
using System.Globalization;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Core.Compilation;

internal static class CompiledVarTypeMapper
{
  /// <summary>
  /// The order matters: bool is tried first, then long, then double, using invariant culture. For
  /// example, "true" gives Boolean, "42" gives Long, and "1e3" and "3.5" give Double because the
  /// Integer style rejects them. "3,5" and "abc" give String. An empty default stays Unspecified,
  /// which maps to object?.
  /// </summary>
  public static ActionVarType Resolve(ActionVariable variable)
  {
    if (variable.Type != ActionVarType.Unspecified)
    {
      return variable.Type;
    }

    var defaultValue = variable.DefaultValue;
    if (string.IsNullOrEmpty(defaultValue))
    {
      return ActionVarType.Unspecified;
    }

    return bool.TryParse(defaultValue, out _)
      ? ActionVarType.Boolean
      : long.TryParse(defaultValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out _)
        ? ActionVarType.Long
        : double.TryParse(defaultValue, NumberStyles.Float, CultureInfo.InvariantCulture, out _)
          ? ActionVarType.Double
          : ActionVarType.String;
  }

  /// <summary>
  /// RhsPattern holds a {0} slot filled by string.Format in FormatAssignRhs; List and the fallback
  /// pass the value through unchanged.
  /// </summary>
  public static TypeSpec GetSpec(ActionVarType type) => type switch
  {
    ActionVarType.String or ActionVarType.Path =>
      new TypeSpec { FieldTypeName = "string?", RhsPattern = "Convert.ToString({0})" },
    ActionVarType.Double =>
      new TypeSpec { FieldTypeName = "double", RhsPattern = "Convert.ToDouble({0})" },
    ActionVarType.Long =>
      new TypeSpec { FieldTypeName = "long", RhsPattern = "Convert.ToInt64({0})" },
    ActionVarType.Boolean =>
      new TypeSpec { FieldTypeName = "bool", RhsPattern = "Convert.ToBoolean({0})" },
    ActionVarType.List =>
      new TypeSpec { FieldTypeName = "IList<string>?", RhsPattern = "{0}" },
    ActionVarType.Dictionary =>
      new TypeSpec { FieldTypeName = "IDictionary<string, object>?", RhsPattern = "{0} as IDictionary<string, object>" },
    ActionVarType.DateTime =>
      new TypeSpec { FieldTypeName = "DateTime", RhsPattern = "Convert.ToDateTime({0})" },
    _ => new TypeSpec { FieldTypeName = "object?", RhsPattern = "{0}" },
  };

  /// <summary>
  /// Loading differs from assigning: Long and Double coalesce a null to zero before converting, so
  /// an unset variable loads as 0, and List and Dictionary use "as", so a value of another type
  /// loads as null.
  /// </summary>
  public static string FormatLoadRhs(string getVarExpression, ActionVarType type)
  {
    return type switch
    {
      ActionVarType.Long => $"Convert.ToInt64({getVarExpression} ?? 0L)",
      ActionVarType.Double => $"Convert.ToDouble({getVarExpression} ?? 0d)",
      ActionVarType.Boolean => $"Convert.ToBoolean({getVarExpression})",
      ActionVarType.String or ActionVarType.Path => $"Convert.ToString({getVarExpression})",
      ActionVarType.List => $"{getVarExpression} as IList<string>",
      ActionVarType.Dictionary => $"{getVarExpression} as IDictionary<string, object>",
      ActionVarType.DateTime => $"Convert.ToDateTime({getVarExpression})",
      _ => getVarExpression,
    };
  }

  public static string FormatAssignRhs(string valueExpression, ActionVarType type)
  {
    TypeSpec spec = GetSpec(type);
    return string.Format(spec.RhsPattern, valueExpression);
  }

  internal readonly struct TypeSpec
  {
    public required string FieldTypeName { get; init; }

    public required string RhsPattern { get; init; }
  }
}
