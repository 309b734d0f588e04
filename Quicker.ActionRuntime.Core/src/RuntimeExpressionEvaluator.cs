/*
 * Rewrites user expressions that refer to runtime variables as {name} tokens into identifiers the
 * Z.Expressions EvalContext can run, then evaluates them against a dynamic dictionary of bound
 * values. Evaluate seeds a VariableDictionary and substitutes the clipboard token. It then turns
 * known {name} and @"{name}" forms into v_name identifiers bound in that dictionary, and adds
 * string casts around Split and SplitToList calls before executing. The RunReplacePass methods
 * only substitute and return the rewritten text, choosing between a loop over declared keys and a
 * regex scan by variable and token counts. Assignments to v_name members during evaluation are
 * written back to the runtime context.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Z.Expressions;

namespace Quicker.ActionRuntime.Core;

internal sealed class RuntimeExpressionEvaluator
{
    /// <summary>
    /// Every instance shares the one static context, so its local cache and registered types are
    /// common to all evaluators.
    /// </summary>
    private readonly EvalContext _evalContext = SharedEvalContext;
    /// <summary>
    /// Matches a brace pair with no braces inside and captures the name: "{a}" yields "a", while
    /// "{{a}}" matches only its inner "{a}".
    /// </summary>
    private static readonly Regex VarPattern = new(@"\{([^\{\}]+)\}", RegexOptions.Compiled | RegexOptions.CultureInvariant);
    /// <summary>
    /// Matches a verbatim string literal whose whole content is one token, such as @"{path}", and
    /// captures path.
    /// </summary>
    private static readonly Regex VerbatimVarPlaceholderPattern = new(@"@""\{([^\}]+)\}""", RegexOptions.Compiled | RegexOptions.CultureInvariant);
    /// <summary>
    /// Matches a verbatim literal that holds a v_ identifier, such as @"v_path", which remains once
    /// tokens inside literals have been replaced.
    /// </summary>
    private static readonly Regex VerbatimVarReferencePattern = new(@"@""(v_[^\""]+)""", RegexOptions.Compiled | RegexOptions.CultureInvariant);
    /// <summary>
    /// Matches "var lines = v_x.Split(" so the source can be cast while the declared name is kept.
    /// </summary>
    private static readonly Regex SplitAssignPattern = new(@"\bvar\s+(?<lines>\w+)\s*=\s*(?<src>v_\w+)\s*\.Split\s*\(", RegexOptions.Compiled | RegexOptions.CultureInvariant);
    /// <summary>
    /// The lookbehind rejects a v_ name that is part of a longer identifier or of a member access,
    /// so "obj.v_x.Split(" is left alone.
    /// </summary>
    private static readonly Regex InlineSplitPattern = new(@"(?<![\w.])(?<src>v_\w+)\s*\.Split\s*\(", RegexOptions.Compiled | RegexOptions.CultureInvariant);
    /// <summary>
    /// Receivers here are v_ identifiers or quicker_in_param; the bare pattern below covers other
    /// names after a known-key check.
    /// </summary>
    private static readonly Regex SplitToListPattern = new(@"(?<![\w.])(?<src>(?:v_[a-zA-Z_][a-zA-Z0-9_]*|quicker_in_param))\.SplitToList\(\s*\)", RegexOptions.Compiled | RegexOptions.CultureInvariant);
    private static readonly Regex SplitToListBarePattern = new(@"(?<![\w.])(?<src>[a-zA-Z_][a-zA-Z0-9_]*)\.SplitToList\(\s*\)", RegexOptions.Compiled | RegexOptions.CultureInvariant);
    private const string ClipTextToken = "{[cliptext]}";
    private const string ClipTextVariable = "vv_cliptext";
    /// <summary>
    /// Appended after a string-cast receiver: it splits on CR/LF, comma or pipe, trims each piece
    /// and drops empty ones, so "a, b|c" becomes a list of "a", "b" and "c".
    /// </summary>
    private const string SplitToListInlineExpr = ".Split(new string[]{\"\\r\\n\",\"\\r\",\"\\n\",\",\",\"|\"}, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).Where(s => s != \"\").ToList()";
    /// <summary>
    /// Above this many declared variables the key loop is never chosen.
    /// </summary>
    private const int RegexReplaceDefinedVarThreshold = 128;
    /// <summary>
    /// Always in the known-key set, even when the context holds no variable of that name.
    /// </summary>
    private const string QuickerInParamKey = "quicker_in_param";
    internal static Regex VarTokenPattern => VarPattern;

    private static readonly EvalContext SharedEvalContext = CreateSharedEvalContext();

    private static EvalContext CreateSharedEvalContext()
    {
        // Registering QuickerCommonExtensions makes its methods callable from expressions run
        // through this context.
        var ctx = new EvalContext { UseLocalCache = true };
        ctx.RegisterType(typeof(QuickerCommonExtensions));
        return ctx;
    }

    /// <summary>
    /// Throws InvalidOperationException for null or blank input. Without variables the text goes to
    /// the evaluator unchanged, apart from a leading "$=" marker.
    /// </summary>
    public object Evaluate(string expression, IRuntimeContext context, bool useVariables)
    {
        if (string.IsNullOrWhiteSpace(expression))
        {
            throw new InvalidOperationException("表达式为空。");
        }

        if (expression.StartsWith("$=", StringComparison.Ordinal))
        {
            expression = expression[2..];
        }

        if (!useVariables)
        {
            return _evalContext.Execute(expression);
        }

        // Debug runs use a subclass that logs each member read and each v_ write.
        dynamic variableDict = context.IsDebugging ? new DebugVariableDictionary(context) : new VariableDictionary(context);
        // Seeded values are stored under their bare names, so an expression may also name a known
        // variable without braces.
        SeedContextVariables((VariableDictionary)variableDict, context);
        expression = ReplaceClipText(expression, context, variableDict);
        var knownKeys = GetKnownExpressionVariableKeys(context);
        // Placeholders are unwrapped before the token pass, so a known @"{name}" becomes the
        // identifier v_name and not a string literal. Any @"v_name" that the token pass leaves
        // inside a literal is unwrapped afterwards as well.
        expression = UnwrapVerbatimVariablePlaceholders(expression, context, variableDict, knownKeys);
        expression = ReplaceVariableTokens(expression, context, variableDict, knownKeys);
        expression = UnwrapVerbatimVariableReferences(expression);
        // The Split casts come after token replacement because their patterns only match v_
        // identifiers, which exist only once tokens are rewritten.
        expression = EnsureTypedSplitAssignment(expression);
        expression = EnsureTypedInlineSplit(expression);
        expression = RewriteSplitToListCalls(expression, knownKeys);

        // This is set through the dynamic binder, so it lands in the property store under
        // "_context"; it has no v_ prefix, so nothing is written back to the context.
        variableDict._context = new RuntimeExpressionContext(context);
        if (context.IsDebugging)
        {
            context.Logger.Info("变量字典内容: " + ((VariableDictionary)variableDict).GetDebugInfo());
            context.Logger.Info("处理后的表达式: " + expression);
        }

        return _evalContext.Execute(expression, variableDict);
    }

    /// <summary>
    /// Performs only the substitution step and returns the rewritten text. The dictionary it fills
    /// is local, so the bound values are not returned. Null or empty input comes back unchanged.
    /// </summary>
    internal static string RunReplacePassOnly(string expression, IRuntimeContext context)
    {
        if (string.IsNullOrEmpty(expression))
        {
            return expression;
        }

        if (expression.StartsWith("$=", StringComparison.Ordinal))
        {
            expression = expression[2..];
        }

        var variableDict = new VariableDictionary(context);
        if (context is RuntimeContext runtime)
        {
            var declaredVariables = runtime.CurrentProgram.Variables;
            // The loop over declared keys is taken only when the count qualifies and no clipboard
            // token is present, because that loop does not replace the token.
            if (declaredVariables is { Count: > 0 } && UseDefinedKeysFastPath(declaredVariables.Count, expression)
                && !MayContainClipText(expression))
            {
                return ReplaceDefinedKeysOnly(runtime, expression, variableDict, declaredVariables);
            }
        }

        expression = ReplaceClipText(expression, context, variableDict);
        return ReplaceVariableTokens(expression, context, variableDict);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static bool MayContainClipText(string expression)
    {
        // The single-character check is cheaper and rules out most texts before the substring
        // search.
        return expression.Contains('[', StringComparison.Ordinal)
            && expression.Contains(ClipTextToken, StringComparison.Ordinal);
    }

    internal static VariableDictionary CreateBindingDictionary(IRuntimeContext context) => new VariableDictionary(context);

    internal static string RunReplacePassWithDictionary(string expression, RuntimeContext runtime, VariableDictionary variableDict)
    {
        return RunReplacePassWithDictionaryCore(expression, runtime, variableDict);
    }

    /// <summary>
    /// Any RuntimeContext goes to the core routine; other contexts take the generic path of
    /// clipboard first, then tokens.
    /// </summary>
    internal static string RunReplacePassWithDictionary(string expression, IRuntimeContext context, VariableDictionary variableDict)
    {
        if (context is RuntimeContext runtime)
        {
            return RunReplacePassWithDictionaryCore(expression, runtime, variableDict);
        }

        if (string.IsNullOrEmpty(expression))
        {
            return expression;
        }

        if (expression.StartsWith("$=", StringComparison.Ordinal))
        {
            expression = expression[2..];
        }

        // Returning here skips ClearBindings, so the dictionary keeps whatever an earlier pass
        // bound.
        if (!expression.Contains('{', StringComparison.Ordinal))
        {
            return expression;
        }

        // Clears the bindings of the previous pass so that v_ names bound for another expression
        // are not visible.
        variableDict.ClearBindings();
        expression = ReplaceClipText(expression, context, variableDict);
        return ReplaceVariableTokens(expression, context, variableDict);
    }

    private static string RunReplacePassWithDictionaryCore(
        string expression,
        RuntimeContext runtime,
        VariableDictionary variableDict)
    {
        if (string.IsNullOrEmpty(expression))
        {
            return expression;
        }

        if (expression.StartsWith("$=", StringComparison.Ordinal))
        {
            expression = expression[2..];
        }

        if (!expression.Contains('{', StringComparison.Ordinal))
        {
            return expression;
        }

        variableDict.ClearBindings();
        // A small store with no '[' (so no clipboard token) takes a direct loop that reads
        // VariableStore. When the program declares no variables, control falls through to the
        // checks below.
        if (runtime.VariableStore.Count <= 17 && expression.IndexOf('[') < 0)
        {
            var declaredVariables = runtime.CurrentProgram.Variables;
            if (declaredVariables is { Count: > 0 })
            {
                var variables = runtime.VariableStore;
                for (var i = 0; i < declaredVariables.Count; i++)
                {
                    var key = declaredVariables[i].Key;
                    if (string.IsNullOrWhiteSpace(key))
                    {
                        continue;
                    }

                    var token = "{" + key + "}";
                    // Matching is ordinal, so "{Name}" does not match a key declared as "name".
                    if (!expression.Contains(token, StringComparison.Ordinal))
                    {
                        continue;
                    }

                    variables.TryGetValue(key, out var value);
                    var dynamicVar = "v_" + key;
                    if (value is null)
                    {
                        runtime.Logger.Warning($"变量 {key} 的值为 null，可能会造成表达式解析出错。");
                    }

                    // This narrows longs the same way as BindExpressionVariable: 42L is bound as
                    // int 42, while int.MaxValue stored as a long stays long because both bounds
                    // are exclusive.
                    variableDict.SetBinding(dynamicVar, value is long l && l is > int.MinValue and < int.MaxValue ? (int)l : value);
                    // The replacement contains no braces, so later keys cannot match inside it.
                    expression = expression.Replace(token, dynamicVar, StringComparison.Ordinal);
                }

                return expression;
            }
        }

        var definedVars = runtime.CurrentProgram.Variables;
        if (definedVars is { Count: > 0 }
            && UseDefinedKeysFastPath(definedVars.Count, expression)
            && !MayContainClipText(expression))
        {
            return ReplaceDefinedKeysOnly(runtime, expression, variableDict, definedVars);
        }

        expression = ReplaceClipText(expression, runtime, variableDict);
        return ReplaceVariableTokens(expression, runtime, variableDict);
    }

    private static HashSet<string> GetKnownExpressionVariableKeys(IRuntimeContext context)
    {
        // The set ignores case, so a token's case need not match the stored key.
        var keys = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { QuickerInParamKey };
        foreach (var key in context.GetVariables().Keys)
        {
            if (!string.IsNullOrWhiteSpace(key))
            {
                keys.Add(key);
            }
        }

        // Declared keys are added only when the context has compiled variables; otherwise only
        // stored keys and quicker_in_param are known.
        if (context.CompiledVars is not null && context.CurrentProgram.Variables is { } definedVars)
        {
            foreach (var definedVar in definedVars)
            {
                if (!string.IsNullOrWhiteSpace(definedVar.Key))
                {
                    keys.Add(definedVar.Key);
                }
            }
        }

        return keys;
    }

    private static void SeedContextVariables(VariableDictionary variableDict, IRuntimeContext context)
    {
        foreach (var key in GetKnownExpressionVariableKeys(context))
        {
            // Keys starting with "__rt_" are not exposed to expressions.
            if (key.StartsWith("__rt_", StringComparison.Ordinal))
            {
                continue;
            }

            // SetProperty bypasses the write-back in TrySetMember, so seeding does not change the
            // context.
            variableDict.SetProperty(key, CoerceExpressionVariable(context.GetVar(key)));
        }
    }

    private static string ReplaceClipText(string expression, IRuntimeContext context, dynamic variableDict)
    {
        if (!expression.Contains(ClipTextToken, StringComparison.Ordinal))
        {
            return expression;
        }

        // A missing clipboard value is bound as an empty string, not null.
        var clipText = context.HostServices.TryGetClipboardText() ?? string.Empty;
        ((VariableDictionary)variableDict).SetProperty(ClipTextVariable, clipText);
        // "vv_cliptext" does not start with "v_", so an assignment to it is not written back to
        // the context.
        return expression.Replace(ClipTextToken, ClipTextVariable, StringComparison.Ordinal);
    }

    private static string UnwrapVerbatimVariablePlaceholders(string expression, IRuntimeContext context, dynamic variableDict, IReadOnlySet<string> knownKeys)
    {
        var processedVars = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        return VerbatimVarPlaceholderPattern.Replace(expression, match =>
        {
            var varName = match.Groups[1].Value;
            // Unknown names keep the literal, so an ordinary verbatim string such as @"{text}"
            // remains a string.
            if (!knownKeys.Contains(varName))
            {
                return match.Value;
            }

            var dynamicVar = "v_" + varName;
            // Only the first occurrence reads the context; later occurrences reuse that binding.
            if (!processedVars.Contains(varName))
            {
                processedVars.Add(varName);
                var value = CoerceExpressionVariable(context.GetVar(varName));
                if (value is null)
                {
                    context.Logger.Warning($"变量 {varName} 的值为 null，可能会造成表达式解析出错。");
                }

                ((VariableDictionary)variableDict).SetProperty(dynamicVar, value);
            }

            return dynamicVar;
        });
    }

    private static string UnwrapVerbatimVariableReferences(string expression)
    {
        // @"v_path" becomes v_path; other verbatim literals do not match.
        return VerbatimVarReferencePattern.Replace(expression, match => match.Groups[1].Value);
    }

    private static string EnsureTypedSplitAssignment(string expression)
    {
        // "var lines = v_text.Split(" becomes "var lines = ((string)v_text).Split(", which gives
        // the call a string receiver.
        return SplitAssignPattern.Replace(expression, match =>
        {
            var linesVar = match.Groups["lines"].Value;
            var source = match.Groups["src"].Value;
            return $"var {linesVar} = ((string){source}).Split(";
        });
    }

    private static string EnsureTypedInlineSplit(string expression)
    {
        // After the previous rewrite the name is followed by ")", so this pattern does not match
        // it again and no double cast occurs.
        return InlineSplitPattern.Replace(expression, match =>
        {
            var source = match.Groups["src"].Value;
            return "((string)" + source + ").Split(";
        });
    }

    private static string RewriteSplitToListCalls(string expression, IReadOnlySet<string> knownKeys)
    {
        expression = SplitToListPattern.Replace(
            expression,
            match => "((string)" + match.Groups["src"].Value + ")" + SplitToListInlineExpr);

        // A bare receiver is rewritten only if it has the v_ prefix or is a known key, so
        // SplitToList on an unrelated local is left untouched. Known keys are reachable under
        // their bare names because seeding binds them that way.
        return SplitToListBarePattern.Replace(expression, match =>
        {
            var ident = match.Groups["src"].Value;
            if (!ident.StartsWith("v_", StringComparison.Ordinal) && !knownKeys.Contains(ident))
            {
                return match.Value;
            }

            return "((string)" + ident + ")" + SplitToListInlineExpr;
        });
    }

    private static string ReplaceVariableTokens(string expression, IRuntimeContext context, dynamic variableDict)
    {
        // The known keys are rebuilt from the context on each call.
        return ReplaceVariableTokens(expression, context, variableDict, GetKnownExpressionVariableKeys(context));
    }

    private static string ReplaceVariableTokens(string expression, IRuntimeContext context, dynamic variableDict, IReadOnlySet<string> knownKeys)
    {
        if (context is RuntimeContext runtime)
        {
            var actionVariables = runtime.CurrentProgram.Variables;
            var declaredCount = actionVariables is { Count: > 0 }
                ? actionVariables.Count
                : runtime.GetReplaceableVariableCount();

            // In this branch the key loop does not return, so the regex pass still runs over
            // whatever tokens it left. The count comes from the declared list, or from
            // GetReplaceableVariableCount when that list is empty or null.
            if (UseDefinedKeysFastPath(declaredCount, expression))
            {
                // Undeclared tokens such as {quicker_in_param} are left to the regex pass below.
                expression = ReplaceDefinedKeysOnly(runtime, expression, (VariableDictionary)variableDict, actionVariables);
            }
        }
        else if (UseDefinedKeysFastPath(knownKeys.Count, expression))
        {
            // The set is reused when it already is a HashSet; otherwise it is copied with
            // case-insensitive comparison.
            var definedVars = knownKeys as HashSet<string> ?? new HashSet<string>(knownKeys, StringComparer.OrdinalIgnoreCase);
            // This branch returns directly, so tokens the loop did not replace stay in the text.
            return ReplaceDefinedKeysOnlyFallback(expression, context, variableDict, definedVars);
        }

        return ReplaceVariableTokensByRegex(expression, context, variableDict, knownKeys);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static bool UseDefinedKeysFastPath(int definedCount, string expression)
    {
        // A count of 0 or above 128 gives false, and 1 to 16 always gives true.
        if (definedCount == 0 || definedCount > RegexReplaceDefinedVarThreshold)
        {
            return false;
        }

        if (definedCount <= 16)
        {
            return true;
        }

        // From 17 to 64 keys the loop is used only when the text holds more than eight tokens per
        // key; for example, 20 keys need over 160 matches. From 65 to 128 the result is false.
        return definedCount <= 64 && VarPattern.Matches(expression).Count > definedCount * 8;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static string ReplaceDefinedKeysOnly(
        RuntimeContext context,
        string expression,
        VariableDictionary variableDict,
        IList<ActionVariable>? declaredVariables)
    {
        // With no declared list, the loop below enumerates the context's declared keys instead;
        // those keys are not checked for blanks.
        if (declaredVariables is { Count: > 0 })
        {
            for (var i = 0; i < declaredVariables.Count; i++)
            {
                var key = declaredVariables[i].Key;
                if (string.IsNullOrWhiteSpace(key))
                {
                    continue;
                }

                var token = "{" + key + "}";
                if (!expression.Contains(token, StringComparison.Ordinal))
                {
                    continue;
                }

                // A failed lookup leaves value null, and null is bound after the warning.
                context.TryGetStoredVariable(key, out var value);
                var dynamicVar = "v_" + key;
                if (value is null)
                {
                    context.Logger.Warning($"变量 {key} 的值为 null，可能会造成表达式解析出错。");
                }

                variableDict.SetBinding(dynamicVar, BindExpressionVariable(value));
                expression = expression.Replace(token, dynamicVar, StringComparison.Ordinal);
            }

            return expression;
        }

        foreach (var key in context.EnumerateDeclaredVariableKeys())
        {
            var token = "{" + key + "}";
            if (!expression.Contains(token, StringComparison.Ordinal))
            {
                continue;
            }

            context.TryGetStoredVariable(key, out var value);
            var dynamicVar = "v_" + key;
            if (value is null)
            {
                context.Logger.Warning($"变量 {key} 的值为 null，可能会造成表达式解析出错。");
            }

            variableDict.SetBinding(dynamicVar, BindExpressionVariable(value));
            expression = expression.Replace(token, dynamicVar, StringComparison.Ordinal);
        }

        return expression;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static object? BindExpressionVariable(object? value)
    {
        // 5L becomes int 5; int.MinValue and int.MaxValue stored as longs stay long because both
        // bounds are exclusive.
        if (value is long longValue && longValue is > int.MinValue and < int.MaxValue)
        {
            return (int)longValue;
        }

        return value;
    }

    private static string ReplaceDefinedKeysOnlyFallback(
        string expression,
        IRuntimeContext context,
        dynamic variableDict,
        HashSet<string> definedVars)
    {
        if (!expression.Contains('{', StringComparison.Ordinal))
        {
            return expression;
        }

        // Iterates the whole known-key set and tests each key's token with an ordinal substring
        // search, although the set itself ignores case.
        foreach (var varName in definedVars)
        {
            if (string.IsNullOrWhiteSpace(varName) || varName.StartsWith("__rt_", StringComparison.Ordinal))
            {
                continue;
            }

            var token = "{" + varName + "}";
            if (!expression.Contains(token, StringComparison.Ordinal))
            {
                continue;
            }

            var dynamicVar = "v_" + varName;
            var value = CoerceExpressionVariable(context.GetVar(varName));
            if (value is null)
            {
                context.Logger.Warning($"变量 {varName} 的值为 null，可能会造成表达式解析出错。");
            }

            ((VariableDictionary)variableDict).SetProperty(dynamicVar, value);
            expression = expression.Replace(token, dynamicVar, StringComparison.Ordinal);
        }

        return expression;
    }

    private static string ReplaceVariableTokensByRegex(string expression, IRuntimeContext context, dynamic variableDict, IReadOnlySet<string> knownKeys)
    {
        var processedVars = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Each match is looked up case-insensitively. Names that are not known, such as the
        // contents of an initializer like "{ 1, 2 }", are left as written.
        return VarPattern.Replace(expression, match =>
        {
            var varName = match.Groups[1].Value;
            if (!knownKeys.Contains(varName))
            {
                return match.Value;
            }

            var dynamicVar = "v_" + varName;
            // A repeated name reuses the first binding without reading the context again.
            if (processedVars.Contains(varName))
            {
                return dynamicVar;
            }

            processedVars.Add(varName);
            var value = CoerceExpressionVariable(context.GetVar(varName));
            if (value is null)
            {
                context.Logger.Warning($"变量 {varName} 的值为 null，可能会造成表达式解析出错。");
            }

            ((VariableDictionary)variableDict).SetProperty(dynamicVar, value);
            return dynamicVar;
        });
    }

    /// <summary>
    /// Logs each successful member read, showing v_ names as their {name} token, and logs each v_
    /// write.
    /// </summary>
    private sealed class DebugVariableDictionary : VariableDictionary
    {
        public DebugVariableDictionary(IRuntimeContext context) : base(context)
        {
        }

        public override bool TryGetMember(GetMemberBinder binder, out object? result)
        {
            var success = base.TryGetMember(binder, out result);
            if (success)
            {
                // Length > 2 excludes the bare name "v_", which has no variable part.
                if (binder.Name.StartsWith("v_", StringComparison.Ordinal) && binder.Name.Length > 2)
                {
                    Context.Logger.Info($"[变量读取] {{{binder.Name[2..]}}} -> {result}");
                }
                else
                {
                    Context.Logger.Info($"[变量读取] {binder.Name} = {result}");
                }
            }

            return success;
        }

        public override bool TrySetMember(SetMemberBinder binder, object? value)
        {
            var success = base.TrySetMember(binder, value);
            // The write is logged whether or not the base call succeeded; the base always returns
            // true.
            if (binder.Name.StartsWith("v_", StringComparison.Ordinal) && binder.Name.Length > 2)
            {
                Context.Logger.Info($"[变量写入] {{{binder.Name[2..]}}} = {value}");
            }
            return success;
        }
    }

    /// <summary>
    /// Every arm returns its input, so the result is the value passed in, null included.
    /// </summary>
    private static object? CoerceExpressionVariable(object? value)
    {
        return value switch
        {
            null => null,
            string s => s,
            bool b => b,
            long l => l,
            int i => i,
            double d => d,
            float f => f,
            _ => value
        };
    }

    /// <summary>
    /// Dynamic member store that the evaluator reads from. Keys are compared ordinally, so v_Name
    /// and v_name are distinct entries.
    /// </summary>
    internal class VariableDictionary : DynamicObject
    {
        protected readonly IRuntimeContext Context;
        private readonly Dictionary<string, object?> _properties;

        public VariableDictionary(IRuntimeContext context)
        {
            Context = context;
            _properties = new Dictionary<string, object?>(StringComparer.Ordinal);
        }

        internal void ClearBindings()
        {
            _properties.Clear();
        }

        public override bool TryGetMember(GetMemberBinder binder, out object? result)
        {
            // An unknown name returns false, so the dynamic binder treats it as a missing member.
            return _properties.TryGetValue(binder.Name, out result);
        }

        public override bool TrySetMember(SetMemberBinder binder, object? value)
        {
            _properties[binder.Name] = value;

            // An assignment such as "v_count = 3" stores the value and also calls SetVar("count",
            // 3) on the context.
            if (binder.Name.StartsWith("v_", StringComparison.Ordinal) && binder.Name.Length > 2)
            {
                var varName = binder.Name[2..];
                Context.SetVar(varName, value);
            }

            return true;
        }

        public void SetProperty(string name, object? value)
        {
            // Unlike TrySetMember, SetProperty and SetBinding only store the value and never write
            // back to the context.
            _properties[name] = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        internal void SetBinding(string name, object? value)
        {
            _properties[name] = value;
        }

        public string GetDebugInfo()
        {
            // Produces "name=value" pairs joined by ", " for the debug log.
            return string.Join(", ", _properties.Select(pair => $"{pair.Key}={pair.Value}"));
        }
    }
}
