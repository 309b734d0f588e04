/*
 * Gives declared action variables typed fields in generated C# and produces the source text that
 * reads and writes them. CompiledVarRegistry.Create assigns each distinct key, compared
 * case-insensitively, a valid unique identifier and a resolved type. EmitGet and EmitSetStatement
 * then produce expressions on the accessor "v" for known keys, and fall back to name-based
 * GetVar/SetVar calls for unknown ones. CompiledVarsCodegen emits a nested Vars class with one
 * field per binding and a Bind override that registers a getter and setter lambda for each key.
 * Bindings are enumerated in key order, so the emitted source is stable across runs.
 */
using System.Text;
using Microsoft.CodeAnalysis.CSharp;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core.Codegen;

namespace Quicker.ActionRuntime.Core.Compilation;

/// <summary>
/// Immutable pairing of a variable key with its generated member name and resolved type; the C#
/// field type text is fixed at construction from the type spec.
/// </summary>
internal sealed class CompiledVarBinding
{
  public CompiledVarBinding(string key, string propertyName, ActionVarType varType)
  {
    Key = key;
    PropertyName = propertyName;
    VarType = varType;
    CompiledVarTypeMapper.TypeSpec spec = CompiledVarTypeMapper.GetSpec(varType);
    FieldTypeName = spec.FieldTypeName;
  }

  public string Key { get; }

  public string PropertyName { get; }

  public ActionVarType VarType { get; }

  public string FieldTypeName { get; }

  public string FormatLoadRhs(string getVarExpression)
  {
    return CompiledVarTypeMapper.FormatLoadRhs(getVarExpression, VarType);
  }

  public string FormatAssignRhs(string valueExpression)
  {
    return CompiledVarTypeMapper.FormatAssignRhs(valueExpression, VarType);
  }

  /// <summary>Long 且表达式已调用 ctx.Expr.I64 时保持原表达式，供 Z.Expressions 精确 Int64 比较。</summary>
  public string FormatAssignRhsForEmit(string valueExpression)
  {
    // For Long, text that already calls ctx.Expr.I64 is kept; anything else, e.g.
    // "ctx.GetVar(\"n\")" or "v.a + 1", becomes "Convert.ToInt64(...)".
    if (VarType == ActionVarType.Long &&
        valueExpression.Contains("ctx.Expr.I64(", StringComparison.Ordinal))
    {
      return valueExpression;
    }

    // For String and Path, text beginning with a double quote is taken as a string expression and
    // is not wrapped in Convert.ToString.
    if (VarType is ActionVarType.String or ActionVarType.Path
        && valueExpression.StartsWith('"'))
    {
      return valueExpression;
    }

    return FormatAssignRhs(valueExpression);
  }
}

internal static class CompiledVarEmitContext
{
  public static CompiledVarRegistry? Current { get; set; }
}

internal sealed class CompiledVarRegistry
{
  /// <summary>
  /// Generated code must expose the variables object under this name; the two special cases in
  /// EmitGet also write "v." directly.
  /// </summary>
  public const string AccessorName = "v";

  private readonly Dictionary<string, CompiledVarBinding> _bindingByKey;

  private CompiledVarRegistry(Dictionary<string, CompiledVarBinding> bindingByKey)
  {
    _bindingByKey = bindingByKey;
  }

  public bool HasBindings => _bindingByKey.Count > 0;

  /// <summary>
  /// Both loops in EmitVarsClass enumerate this property, so field declarations and Bind calls come
  /// out in the same case-insensitive key order.
  /// </summary>
  public IEnumerable<CompiledVarBinding> Bindings =>
    _bindingByKey.Values.OrderBy(binding => binding.Key, StringComparer.OrdinalIgnoreCase);

  /// <summary>
  /// Returns null when no usable variable exists. Keys that are blank are skipped, and a key equal
  /// to an earlier one ignoring case is skipped too, so the first declaration's type wins.
  /// </summary>
  public static CompiledVarRegistry? Create(IList<ActionVariable>? variables)
  {
    if (variables == null || variables.Count == 0)
    {
      return null;
    }

    Dictionary<string, CompiledVarBinding> byKey = new(StringComparer.OrdinalIgnoreCase);
    // Names are compared ordinally, so distinct keys that sanitize to the same text get suffixes;
    // for example, "a-b" then "a b" yield "a_b" and "a_b_2".
    HashSet<string> usedPropertyNames = new(StringComparer.Ordinal);

    foreach (ActionVariable variable in variables)
    {
      if (string.IsNullOrWhiteSpace(variable.Key) || byKey.ContainsKey(variable.Key))
      {
        continue;
      }

      string propertyName = AllocatePropertyName(variable.Key, usedPropertyNames);
      ActionVarType resolved = CompiledVarTypeMapper.Resolve(variable);
      byKey[variable.Key] = new CompiledVarBinding(variable.Key, propertyName, resolved);
    }

    return byKey.Count == 0 ? null : new CompiledVarRegistry(byKey);
  }

  public bool TryGetBinding(string varKey, out CompiledVarBinding? binding)
  {
    return _bindingByKey.TryGetValue(varKey, out binding);
  }

  public bool TryGetProperty(string varKey, out string? propertyName)
  {
    if (TryGetBinding(varKey, out CompiledVarBinding? binding) && binding != null)
    {
      propertyName = binding.PropertyName;
      return true;
    }

    // On a miss the out value is the empty string, not null.
    propertyName = string.Empty;
    return false;
  }

  public string EmitGet(string varKey)
  {
    // These two keys map to fixed members of v before the registry is consulted, so they resolve
    // even when no variable declares them.
    if (varKey.Equals("quicker_in_param", StringComparison.OrdinalIgnoreCase))
    {
      return "v.quicker_in_param";
    }

    if (varKey.Equals("[cliptext]", StringComparison.OrdinalIgnoreCase))
    {
      return "v.cliptext";
    }

    if (!TryGetBinding(varKey, out CompiledVarBinding? binding) || binding == null)
    {
      // An unregistered key is read through v.GetVar with an escaped literal. Writes to an
      // unregistered key go through ctx.SetVar instead, as shown below.
      return $"v.GetVar({StepCodegenHelper.CsStringLiteral(varKey)})";
    }

    return $"{AccessorName}.{binding.PropertyName}";
  }

  public string EmitSetStatement(string varKey, string valueExpression)
  {
    if (!TryGetBinding(varKey, out CompiledVarBinding? binding) || binding == null)
    {
      return $"ctx.SetVar({StepCodegenHelper.CsStringLiteral(varKey)}, {valueExpression});";
    }

    return $"{AccessorName}.{binding.PropertyName} = {binding.FormatAssignRhsForEmit(valueExpression)};";
  }

  /// <summary>
  /// The first use of a base name keeps it; later clashes try _2, _3 and so on until the set
  /// accepts one, e.g. "x", "x_2", "x_3".
  /// </summary>
  private static string AllocatePropertyName(string key, HashSet<string> usedPropertyNames)
  {
    string baseName = ToPropertyBaseName(key);
    if (usedPropertyNames.Add(baseName))
    {
      return baseName;
    }

    var suffix = 2;
    while (true)
    {
      var candidate = $"{baseName}_{suffix}";
      if (usedPropertyNames.Add(candidate))
      {
        return candidate;
      }

      suffix++;
    }
  }

  private static string ToFieldName(string key)
  {
    var builder = new StringBuilder();
    foreach (var ch in key)
    {
      builder.Append(char.IsLetterOrDigit(ch) || ch == '_' ? ch : '_');
    }

    var name = builder.ToString().Trim('_');
    if (name.Length == 0)
    {
      name = "_var";
    }

    if (char.IsDigit(name[0]))
    {
      name = "v_" + name;
    }

    return IsKeyword(name) ? "@" + name : name;
  }

  private static string ToPropertyBaseName(string key) => ToFieldName(key);

  private static bool IsKeyword(string name)
  {
    return SyntaxFacts.GetKeywordKind(name) != SyntaxKind.None
      || name is "class" or "public" or "private" or "internal" or "static" or "void" or "return"
      or "int" or "long" or "double" or "float" or "short" or "byte" or "bool" or "string" or "object" or "var" or "null" or "true" or "false"
      or "if" or "else" or "for" or "foreach" or "while" or "do" or "switch" or "case" or "break" or "continue"
      or "key" or "value" or "new";
  }
}

internal static class CompiledVarsCodegen
{
  /// <summary>
  /// Returns source lines, each prefixed with indent: one public field per binding, then a Bind
  /// override whose calls register each key with a getter and setter over that field.
  /// </summary>
  public static IReadOnlyList<string> EmitVarsClass(CompiledVarRegistry registry, string indent = "    ")
  {
    List<string> lines =
    [
      $"{indent}private sealed class Vars : CompiledProgramVars",
      indent + "{",
    ];

    foreach (CompiledVarBinding binding in registry.Bindings)
    {
      lines.Add($"{indent}    public {binding.FieldTypeName} {binding.PropertyName};");
    }

    lines.Add(indent + "    protected override void Bind(VarBinder binder)");
    lines.Add(indent + "    {");

    foreach (CompiledVarBinding binding in registry.Bindings)
    {
      string keyLit = StepCodegenHelper.CsStringLiteral(binding.Key);
      string field = $"this.{binding.PropertyName}";

      // Types without a dedicated binder method, such as DateTime, Dictionary and Unspecified,
      // fall to binder.Obj.
      string bind = binding.VarType switch
      {
        ActionVarType.Long => $"binder.I64({keyLit}, () => {field}, x => {field} = x);",
        ActionVarType.Double => $"binder.Num({keyLit}, () => {field}, x => {field} = x);",
        ActionVarType.Boolean => $"binder.Bool({keyLit}, () => {field}, x => {field} = x);",
        ActionVarType.List => $"binder.List({keyLit}, () => {field}, x => {field} = x);",
        _ => $"binder.Obj({keyLit}, () => {field}, x => {field} = x);",
      };

      // String and Path replace the Obj choice made by the switch, so they bind through
      // binder.Str.
      if (binding.VarType is ActionVarType.String or ActionVarType.Path)
      {
        bind = $"binder.Str({keyLit}, () => {field}, x => {field} = x);";
      }

      lines.Add($"{indent}        {bind}");
    }

    lines.Add(indent + "    }");
    lines.Add(indent + "}");
    return lines;
  }
}
