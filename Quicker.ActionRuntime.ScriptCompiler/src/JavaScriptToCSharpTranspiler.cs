/*
 * Turns a JavaScript script, usually written as `function main(ctx) { ... }`, into a C# script by
 * rewriting text rather than parsing it. TryTranspile takes the body of `main` (or the whole text
 * if there is no such function) and passes it to TransformBody. TransformBody splits it into
 * lines, re-indents them and runs each through TransformLine. TransformLine converts for-of loops,
 * applies TransformExpression's ordered chain of regex and substring rewrites, and fixes
 * declarations and semicolons. The result goes to CSharpScriptRunnerBuilder.WrapBody. Most
 * scanners share one quote-skipping pattern built on ClosesStringLiteral, so braces, commas and
 * colons inside string literals are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.CodeAnalysis.CSharp;

namespace Quicker.ActionRuntime.ScriptCompiler;

public static partial class JavaScriptToCSharpTranspiler
{
    /// <summary>与 CSharpScriptRunnerBuilder 包裹体中转换后的语句对齐（统一缩进 2 空格）。</summary>
    private const int BodyBasePad = 2;

    /// <summary>
    /// Source spaces that make up one nesting level, and output spaces written per level.
    /// GetLeadingSpaceCount counts a tab as 2, so one tab equals one level.
    /// </summary>
    private const int IndentStep = 2;

    /// <summary>将包装器导出的 JavaScript 转为最小 csharp-script。</summary>
    public static bool TryTranspile(string javaScript, out string csharpScript)
    {
        // Same conversion, with the error text thrown away for callers that only need success or
        // failure.
        return TryTranspile(javaScript, out csharpScript, out _);
    }

    /// <summary>将包装器导出的 JavaScript 转为最小 csharp-script。</summary>
    public static bool TryTranspile(string javaScript, out string csharpScript, out string? errorMessage)
    {
        // Both outputs are set first, so every failure path returns an empty script.
        csharpScript = string.Empty;
        errorMessage = null;

        // Null, empty and whitespace-only input is rejected before any scanning, so the helpers
        // below can assume non-empty text.
        if (string.IsNullOrWhiteSpace(javaScript))
        {
            errorMessage = "Script is empty.";
            return false;
        }

        // Any exception from slicing or regex replacement is caught and returned as the error
        // message, so a malformed script gives false instead of throwing.
        try
        {
            var body = ExtractExecutableBody(javaScript);
            if (body is null)
            {
                errorMessage = "Could not extract main(ctx) body.";
                return false;
            }

            // TransformBody already indents each line by BodyBasePad, so the text lines up inside
            // the wrapper that WrapBody adds.
            var csharpBody = TransformBody(body);
            csharpScript = CSharpScriptRunnerBuilder.WrapBody(csharpBody);
            return true;
        }
        catch (Exception ex)
        {
            errorMessage = ex.Message;
            return false;
        }
    }

    /// <summary>
    /// Looks for the exact ordinal text `function main(ctx)` (spacing must match) and returns what
    /// lies between the first `{` after it and the matching `}`. Example: "function main(ctx) {\n
    /// ctx.log('a');\n}" gives "  ctx.log('a');", with the leading spaces kept. If the marker is
    /// present but no brace follows, the result is an empty string. Without the marker, the whole
    /// trimmed text is treated as the body.
    /// </summary>
    internal static string? ExtractExecutableBody(string javaScript)
    {
        var text = javaScript.Trim();
        var mainMarker = text.IndexOf("function main(ctx)", StringComparison.Ordinal);
        if (mainMarker >= 0)
        {
            var openBrace = text.IndexOf('{', mainMarker);
            if (openBrace < 0)
                return string.Empty;

            // The position just past the brace is passed in because ExtractBalancedBlock starts at
            // depth 1, as if that brace had already been read.
            return ExtractBalancedBlock(text, openBrace + 1);
        }

        return text;
    }

    internal static string TransformBody(string body)
    {
        // CRLF and lone CR both become LF. Trailing whitespace is trimmed, and blank lines are
        // dropped. Lines that, once trimmed, are exactly an empty-object return are also dropped,
        // so they produce no output.
        var rawLines = body
            .Replace("\r\n", "\n", StringComparison.Ordinal)
            .Replace('\r', '\n')
            .Split('\n')
            .Select(line => line.TrimEnd())
            .Where(line => !string.IsNullOrWhiteSpace(line))
            .Where(line => !IsIgnorableCompiledReturnLine(line.Trim()))
            .ToArray();

        // The smallest indent becomes level zero, so a body that was nested inside `main` is
        // shifted back to the output's base pad.
        var baseIndent = ResolveBodyBaseIndent(rawLines);
        var sb = new System.Text.StringBuilder();

        foreach (var rawLine in rawLines)
        {
            var indent = GetLeadingSpaceCount(rawLine);
            // Example: with baseIndent 4, a line indented 8 gives (8-4)/2 = 2 levels, so a pad of
            // 2 + 4 = 6 spaces. An indent of 5 truncates to level 0. Lines indented less than the
            // base are clamped to 0 by Math.Max.
            var relativeIndent = Math.Max(0, (indent - baseIndent) / IndentStep);
            var pad = new string(' ', BodyBasePad + (relativeIndent * IndentStep));
            // The original leading whitespace is dropped here; only the computed pad above sets
            // the output indent.
            var line = TransformLine(rawLine.Trim());
            // The separator goes only between lines, so there is no trailing newline, and an
            // all-blank body returns an empty string.
            if (sb.Length > 0)
                sb.Append('\n');
            sb.Append(pad).Append(line);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Matches only these exact forms after trimming. A non-empty `return { a: 1 };` is kept and
    /// later rewritten by ReturnObjectPattern.
    /// </summary>
    private static bool IsIgnorableCompiledReturnLine(string line)
    {
        return line.Equals("return {};", StringComparison.Ordinal)
               || line.Equals("return new { };", StringComparison.Ordinal)
               || line.Equals("return new {};", StringComparison.Ordinal);
    }

    /// <summary>
    /// 取非 `return ` 开头行中的最小缩进。
    /// </summary>
    private static int ResolveBodyBaseIndent(IReadOnlyList<string> rawLines)
    {
        // Lines starting with `return ` are left out, so a return placed at a shallower indent
        // does not lower the base. That return line is then clamped to level 0. If every line is a
        // return, the base is 0.
        var indents = rawLines
            .Where(line => !string.IsNullOrWhiteSpace(line))
            .Where(line => !line.TrimStart().StartsWith("return ", StringComparison.Ordinal))
            .Select(GetLeadingSpaceCount)
            .ToList();

        return indents.Count == 0 ? 0 : indents.Min();
    }

    /// <summary>
    /// Counts a space as 1 and a tab as 2, stopping at the first other character. Example: "\t  x"
    /// gives 4.
    /// </summary>
    private static int GetLeadingSpaceCount(string line)
    {
        var count = 0;
        foreach (var ch in line)
        {
            if (ch == ' ')
                count++;
            else if (ch == '\t')
                count += 2;
            else
                break;
        }

        return count;
    }

    /// <summary>
    /// The steps run in a fixed order that later steps depend on. Whole-line `//` comments are
    /// returned untouched, with no rewriting and no added semicolon. A comment after code on the
    /// same line is not detected.
    /// </summary>
    private static string TransformLine(string line)
    {
        var trimmed = line.Trim();
        if (trimmed.StartsWith("//", StringComparison.Ordinal))
            return trimmed;

        // For-of runs first, while the line still has its JavaScript `for (const x of ...)` form.
        // If the line is not in that form, it is kept as is.
        var transformed = TryTransformForOf(trimmed) ?? trimmed;
        transformed = TransformExpression(transformed);
        // TransformInlineObjectLiterals skips braces right after `return `, so returned object
        // literals reach this step. Example: `return { ok: true };` becomes `return new { ok =
        // true };`. The pattern only matches bodies with no `}` inside.
        transformed = ReturnObjectPattern().Replace(transformed, match => BuildReturnAnonymous(match.Groups[1].Value));

        transformed = transformed.Replace("return {};", "return new { };", StringComparison.Ordinal);
        // Counting loops written with `let` get `int` loop variables.
        transformed = transformed.Replace("for (let ", "for (int ", StringComparison.Ordinal);
        // Any line that starts with `let ` is declared as `int` whatever its initializer. A line
        // that starts with `const ` gets `var`, so its type is inferred.
        if (transformed.StartsWith("let ", StringComparison.Ordinal))
            transformed = "int " + transformed["let ".Length..];
        if (transformed.StartsWith("const ", StringComparison.Ordinal))
            transformed = "var " + transformed["const ".Length..];

        // A semicolon is added unless the line already ends a statement or opens or closes a
        // block. Example: `ctx.log(x)` ends as `ctx.Log(x);`, while `} else {` is unchanged.
        if (!transformed.EndsWith(";", StringComparison.Ordinal)
            && !transformed.EndsWith("{", StringComparison.Ordinal)
            && !transformed.EndsWith("}", StringComparison.Ordinal))
        {
            transformed += ";";
        }

        return transformed;
    }

    /// <summary>
    /// Rewrites `for (const item of ctx.list.items(a)) {` into `foreach (var item in
    /// ctx.list.items(a)) {`. Returns null if the line does not start exactly with `for (const `,
    /// has no ` of `, has no closing paren for the header, or does not continue with `{`. The
    /// `ctx.list` name is mapped later by TransformExpression.
    /// </summary>
    private static string? TryTransformForOf(string line)
    {
        const string prefix = "for (const ";
        if (!line.StartsWith(prefix, StringComparison.Ordinal))
            return null;

        var ofIndex = line.IndexOf(" of ", StringComparison.Ordinal);
        if (ofIndex < 0)
            return null;

        // Everything between the prefix and the first ` of ` becomes the loop variable, copied
        // verbatim.
        var variable = line[prefix.Length..ofIndex];
        var collectionStart = ofIndex + " of ".Length;
        if (!TryReadForOfCollectionEnd(line, collectionStart, out var collectionEnd))
            return null;

        var collection = line[collectionStart..collectionEnd].Trim();
        // collectionEnd points at the header's `)`, which is removed so only the block opener is
        // left.
        var remainder = line[collectionEnd..].TrimStart();
        if (remainder.StartsWith(")", StringComparison.Ordinal))
            remainder = remainder[1..].TrimStart();

        if (!remainder.StartsWith("{", StringComparison.Ordinal))
            return null;

        return $"foreach (var {variable} in {collection}) {remainder}";
    }

    /// <summary>
    /// Finds the `)` that closes the for header. It scans from the collection start, skips quoted
    /// text and counts nested parentheses, so calls inside the collection expression don't end it
    /// early. Braces and brackets are not counted. Returns false if no `)` at depth 0 exists.
    /// </summary>
    private static bool TryReadForOfCollectionEnd(string line, int start, out int end)
    {
        end = -1;
        var parenDepth = 0;
        var inString = false;
        var stringQuote = '\0';

        for (var i = start; i < line.Length; i++)
        {
            var ch = line[i];
            if (inString)
            {
                if (ClosesStringLiteral(line, i, stringQuote))
                    inString = false;
                continue;
            }

            if (ch == '"' || ch == '\'')
            {
                inString = true;
                stringQuote = ch;
                continue;
            }

            if (ch == '(')
            {
                parenDepth++;
                continue;
            }

            if (ch != ')')
                continue;

            if (parenDepth == 0)
            {
                end = i;
                return true;
            }

            parenDepth--;
        }

        return false;
    }

    /// <summary>
    /// The order is significant. The coerce-items idioms are matched before `typeof` and `===` are
    /// rewritten, because they rely on that syntax. Object literals are rewritten before single
    /// quotes are converted, so the builders can decode quoted keys themselves. The empty-string
    /// condition check runs last, after `''` has become `""`.
    /// </summary>
    private static string TransformExpression(string expression)
    {
        var transformed = expression;

        // Turns `typeof x === 'string' ? x.split(/[\r\n,]+/).filter(Boolean) : x` into
        // `ctx.coerceItems(x)`. The lowercase name is then capitalised by the mapping table below.
        transformed = CoerceItemsTypeCheckPattern().Replace(
            transformed,
            match => "ctx.coerceItems(" + match.Groups[1].Value + ")");

        // Turns `= expr.split(/[\r\n,]+/).filter(Boolean)` into `= ctx.coerceItems(expr)`, keeping
        // the `=` and its spacing from group 1.
        transformed = CoerceItemsAssignSplitPattern().Replace(
            transformed,
            match => match.Groups[1].Value + "ctx.coerceItems(" + match.Groups[2].Value + ")");

        // Plain ordinal, case-sensitive substring replacements in table order. Each JavaScript
        // prefix ends in `.` or `(`, so longer names such as `ctx.textual.` are left alone.
        foreach (var (jsPrefix, csPrefix) in DirectApiMappings)
            transformed = transformed.Replace(jsPrefix, csPrefix, StringComparison.Ordinal);

        // The assignment form runs first and writes ` =` after the name. The read form then
        // rewrites the other references. A name already prefixed with `@` no longer matches the
        // read pattern, so it is not rewritten twice. Example: `ctx.vars.class = 1` becomes
        // `ctx.vars.@class = 1`.
        transformed = VarsAssignPattern().Replace(transformed, match => "ctx.vars." + FormatAnonymousMemberName(match.Groups[1].Value) + " =");
        transformed = VarsReadPattern().Replace(transformed, match => "ctx.vars." + FormatAnonymousMemberName(match.Groups[1].Value));
        // A double-underscore identifier followed by a member becomes a string indexer. Example:
        // `__tmp.name` becomes `__tmp["name"]`.
        transformed = TempDictionaryAccessPattern()
            .Replace(transformed, match => match.Groups[1].Value + "[\"" + match.Groups[2].Value + "\"]");
        // After mapping, a lowercase method on one of the listed namespaces is capitalised.
        // Example: `ctx.Text.trim(` becomes `ctx.Text.Trim(`.
        transformed = ApiMethodPattern().Replace(transformed, match =>
            $"{match.Groups[1].Value}{char.ToUpperInvariant(match.Groups[2].Value[0])}{match.Groups[2].Value[1..]}(");

        transformed = transformed.Replace("Number(", "Convert.ToDouble(", StringComparison.Ordinal);
        // Together with the next line, `typeof x === 'string'` becomes `x is string`. This has to
        // happen before the strict-equality rewrite turns `===` into `==`.
        transformed = transformed.Replace("typeof ", string.Empty, StringComparison.Ordinal);
        transformed = transformed.Replace(" === 'string'", " is string", StringComparison.Ordinal);
        // The pattern matches whole string literals first, so `===` inside quotes is kept. Only a
        // real operator fills group 1. Example: `a === 'x===='` becomes `a == 'x===='`.
        transformed = StrictEqualityPattern().Replace(transformed, match => match.Groups[1].Success ? match.Groups[1].Value : match.Value);
        transformed = transformed.Replace("?? []", "?? Array.Empty<object>()", StringComparison.Ordinal);

        // Catches the same idiom in its `x is string ? ...` form, for example one produced by the
        // two lines above. It writes the final `ctx.Flow.CoerceItems` name directly because the
        // mapping step has already run.
        transformed = CoerceItemsIsStringTernaryPattern().Replace(
            transformed,
            match => "ctx.Flow.CoerceItems(" + match.Groups[1].Value + ")");

        // Second pass of the split idiom, after the mapping table. It also writes the final
        // capitalised name.
        transformed = CoerceItemsAssignSplitPattern().Replace(
            transformed,
            match => match.Groups[1].Value + "ctx.Flow.CoerceItems(" + match.Groups[2].Value + ")");

        // Object literals are rewritten while they may still contain single-quoted keys and
        // values. The builders convert those through ToCSharpString, and any remaining `'...'`
        // strings are converted next.
        transformed = TransformInlineObjectLiterals(transformed);
        transformed = ReplaceJsSingleQuotedStrings(transformed);
        transformed = CoerceEmptyStringBooleanConditions(transformed);
        return transformed;
    }

    private static string CoerceEmptyStringBooleanConditions(string expression)
    {
        // JavaScript treats an empty string as false, so `if ("")` and `else if ("")` become `if
        // (false)`. Group 1 keeps an `else ` prefix. This runs after quote conversion, so a source
        // `if ('')` is covered too.
        return EmptyStringBooleanConditionPattern().Replace(expression, match => match.Groups[1].Value + "if (false)");
    }

    /// <summary>
    /// Copies double-quoted segments as they are, so apostrophes inside them are not touched. Each
    /// single-quoted literal, up to its first unescaped closing quote, is re-encoded through
    /// ToCSharpString. Example: `'it\'s'` becomes `"it's"`. An unterminated single quote causes the
    /// rest of the text to be copied unchanged.
    /// </summary>
    private static string ReplaceJsSingleQuotedStrings(string expression)
    {
        var builder = new System.Text.StringBuilder(expression.Length);
        for (var index = 0; index < expression.Length; index++)
        {
            if (expression[index] == '"')
            {
                // The helper leaves index on the closing `"` (or at the end), and the loop's
                // increment then moves past it.
                AppendVerbatimDoubleQuotedSegment(expression, builder, ref index);
                continue;
            }

            if (expression[index] != '\'')
            {
                builder.Append(expression[index]);
                continue;
            }

            var end = index + 1;
            while (end < expression.Length && !ClosesStringLiteral(expression, end, '\''))
                end++;

            if (end >= expression.Length)
            {
                builder.Append(expression[index..]);
                break;
            }

            builder.Append(ToCSharpString(expression[index..(end + 1)]));
            index = end;
        }

        return builder.ToString();
    }

    /// <summary>
    /// Copies a double-quoted literal from its opening quote up to the closing one. A backslash is
    /// copied together with the character after it, so `\"` does not end the segment.
    /// </summary>
    private static void AppendVerbatimDoubleQuotedSegment(string expression, System.Text.StringBuilder builder, ref int index)
    {
        builder.Append('"');
        index++;
        while (index < expression.Length)
        {
            var ch = expression[index];
            if (ch == '\\' && index + 1 < expression.Length)
            {
                builder.Append(ch);
                builder.Append(expression[index + 1]);
                index += 2;
                continue;
            }

            builder.Append(ch);
            if (ch == '"')
                break;
            index++;
        }
    }

    /// <summary>
    /// Each pass replaces one brace pair that has no braces inside it and looks like a JavaScript
    /// object. The loop runs until no such pair is found. The checks in
    /// TryFindInnermostObjectLiteral reject the `new { ... }` and `{ [..] = .. }` text that earlier
    /// passes produce, which is what lets the loop stop.
    /// </summary>
    private static string TransformInlineObjectLiterals(string expression)
    {
        var result = expression;
        while (TryFindInnermostObjectLiteral(result, out var literalStart, out var literalEnd))
        {
            var inner = result[(literalStart + 1)..literalEnd].Trim();
            // Counts top-level commas since the nearest preceding `ctx.RunStep(`, which gives the
            // argument position counted from 0. It is -1 when there is no such call.
            var argIndex = GetRunStepCommaCountBeforeBrace(result, literalStart);
            var forceAnonymous = argIndex is 1 or 2;

            // An empty literal as the second or third RunStep argument is removed together with
            // its leading comma. Example: `ctx.RunStep('x', {}, {})` becomes `ctx.RunStep('x')`
            // after two passes. An empty literal anywhere else becomes `null`.
            if (string.IsNullOrWhiteSpace(inner) && forceAnonymous)
            {
                var removeStart = literalStart;
                while (removeStart > 0 && char.IsWhiteSpace(result[removeStart - 1]))
                    removeStart--;
                if (removeStart > 0 && result[removeStart - 1] == ',')
                    removeStart--;
                result = result[..removeStart] + result[(literalEnd + 1)..];
                continue;
            }

            // Identifier keys with simple values give an anonymous type. Otherwise a string-keyed
            // dictionary is built. Example: `{ a: 1, 'b-c': 2 }` becomes `new Dictionary<string,
            // object?> { ["a"] = 1, ["b-c"] = 2 }`.
            var useAnonymous = CanUseAnonymousInitializer(inner);
            var initializer = string.IsNullOrWhiteSpace(inner)
                ? "null"
                : useAnonymous
                    ? BuildAnonymousInitializer(inner)
                    : BuildDictionaryInitializer(inner);
            result = result[..literalStart] + initializer + result[(literalEnd + 1)..];
        }

        return result;
    }

    /// <summary>
    /// Walks from just after the call's `(` up to the brace. It skips quoted text and counts commas
    /// only at paren and brace depth 0, so commas inside nested calls or objects don't shift the
    /// position.
    /// </summary>
    private static int GetRunStepCommaCountBeforeBrace(string expression, int braceIndex)
    {
        const string method = "ctx.RunStep(";
        var methodIndex = expression.LastIndexOf(method, braceIndex, StringComparison.Ordinal);
        if (methodIndex < 0)
            return -1;

        var openParen = methodIndex + method.Length - 1;
        var parenDepth = 0;
        var braceDepth = 0;
        var inString = false;
        var stringQuote = '\0';
        var commas = 0;

        for (var i = openParen + 1; i < braceIndex; i++)
        {
            var ch = expression[i];
            if (inString)
            {
                if (ClosesStringLiteral(expression, i, stringQuote))
                    inString = false;
                continue;
            }

            if (ch == '"' || ch == '\'')
            {
                inString = true;
                stringQuote = ch;
                continue;
            }

            if (ch == '(')
            {
                parenDepth++;
                continue;
            }

            if (ch == ')')
            {
                parenDepth--;
                continue;
            }

            if (ch == '{')
            {
                braceDepth++;
                continue;
            }

            if (ch == '}')
            {
                braceDepth--;
                continue;
            }

            if (ch == ',' && parenDepth == 0 && braceDepth == 0)
                commas++;
        }

        return commas;
    }

    /// <summary>
    /// Returns the first `{` outside quotes whose balanced block contains no further brace, and
    /// either is empty or contains a colon. Blocks that are already C# syntax are skipped, as are
    /// braces right after `return `, which ReturnObjectPattern handles later. An unbalanced brace
    /// is skipped and the scan goes on.
    /// </summary>
    private static bool TryFindInnermostObjectLiteral(string expression, out int start, out int end)
    {
        start = -1;
        end = -1;

        var inString = false;
        var stringQuote = '\0';
        for (var index = 0; index < expression.Length; index++)
        {
            var ch = expression[index];
            if (inString)
            {
                if (ClosesStringLiteral(expression, index, stringQuote))
                    inString = false;
                continue;
            }

            if (ch == '"' || ch == '\'')
            {
                inString = true;
                stringQuote = ch;
                continue;
            }

            if (ch != '{')
                continue;

            // Checks whether the exact 7 characters before the brace are `return `.
            if (index >= 7 && expression.AsSpan(index - 7, 7).Equals("return ", StringComparison.Ordinal))
                continue;

            if (!TryReadBalancedBraces(expression, index, out var close))
                continue;

            var inner = expression[(index + 1)..close];
            if (ContainsBraceOutsideStrings(inner))
                continue;

            var trimmedInner = inner.Trim();
            // A non-empty block without a colon is a statement block or a C# initializer, not a
            // JavaScript object.
            if (trimmedInner.Length > 0 && !trimmedInner.Contains(':'))
                continue;

            // These three checks reject the output of earlier passes (dictionary indexers,
            // anonymous member assignments and `new {`). Without them the loop would keep matching
            // its own output.
            if (IsCSharpCollectionInitializerContent(inner.AsSpan()))
                continue;

            if (IsCSharpAnonymousInitializerContent(inner))
                continue;

            if (IsPrecededByNewKeyword(expression, index))
                continue;

            start = index;
            end = close;
            return true;
        }

        return false;
    }

    private static bool IsCSharpCollectionInitializerContent(ReadOnlySpan<char> inner)
    {
        var trimmed = inner.Trim();
        return trimmed.StartsWith("[", StringComparison.Ordinal);
    }

    /// <summary>
    /// Text with `=` and no `:` is read as already-converted anonymous members. A JavaScript
    /// literal like `{ a: x == 1 }` still qualifies because it has a colon.
    /// </summary>
    private static bool IsCSharpAnonymousInitializerContent(string inner)
    {
        return inner.Contains('=') && !inner.Contains(':');
    }

    /// <summary>
    /// Skips whitespace backwards, then requires the three characters before it to be `new`,
    /// standing alone. Example: `x = new {` matches and `renew {` does not. `index &lt; 2` means
    /// there is no room for three characters.
    /// </summary>
    private static bool IsPrecededByNewKeyword(string expression, int braceIndex)
    {
        var index = braceIndex - 1;
        while (index >= 0 && char.IsWhiteSpace(expression[index]))
            index--;

        if (index < 2)
            return false;

        if (!expression.AsSpan(index - 2, 3).Equals("new", StringComparison.Ordinal))
            return false;

        return index == 2 || !char.IsLetterOrDigit(expression[index - 3]);
    }

    /// <summary>
    /// Entries without a colon are kept verbatim, so shorthand `{ a }` becomes the projection `new
    /// { a }`. Keys are escaped through FormatAnonymousMemberName, and values are converted
    /// recursively.
    /// </summary>
    private static string BuildAnonymousInitializer(string entries)
    {
        var parts = new List<string>();
        foreach (var pair in SplitObjectEntries(entries))
        {
            if (!TrySplitObjectEntry(pair, out var key, out var valuePart))
            {
                var trimmed = pair.Trim();
                if (!string.IsNullOrWhiteSpace(trimmed))
                    parts.Add(trimmed);
                continue;
            }

            var value = ConvertJsValueExpression(valuePart);
            parts.Add(FormatAnonymousMemberName(key) + " = " + value);
        }

        return parts.Count == 0
            ? "new { }"
            : "new { " + string.Join(", ", parts) + " }";
    }

    /// <summary>
    /// Entries without a colon are dropped. Keys are passed through ToCSharpString, so `'k'` and
    /// `k` both become `"k"` and a double-quoted key is kept. If no entries remain, the result is
    /// `null`.
    /// </summary>
    private static string BuildDictionaryInitializer(string entries)
    {
        var parts = new List<string>();
        foreach (var pair in SplitObjectEntries(entries))
        {
            if (!TrySplitObjectEntry(pair, out var key, out var valuePart))
                continue;

            var value = ConvertJsValueExpression(valuePart);
            parts.Add($"[{ToCSharpString(key)}] = {value}");
        }

        return parts.Count == 0
            ? "null"
            : "new Dictionary<string, object?> { " + string.Join(", ", parts) + " }";
    }

    /// <summary>
    /// Counts brace depth from openIndex, ignoring quoted text, and returns the index where the
    /// depth first returns to zero. Returns false for a bad start index or a block that never
    /// closes.
    /// </summary>
    private static bool TryReadBalancedBraces(string expression, int openIndex, out int closeIndex)
    {
        closeIndex = -1;
        if (openIndex < 0 || openIndex >= expression.Length || expression[openIndex] != '{')
            return false;

        var depth = 0;
        var inString = false;
        var stringQuote = '\0';
        for (var index = openIndex; index < expression.Length; index++)
        {
            var ch = expression[index];
            if (inString)
            {
                if (ClosesStringLiteral(expression, index, stringQuote))
                    inString = false;
                continue;
            }

            if (ch == '"' || ch == '\'')
            {
                inString = true;
                stringQuote = ch;
                continue;
            }

            if (ch == '{')
            {
                depth++;
                continue;
            }

            if (ch != '}')
                continue;

            depth--;
            if (depth == 0)
            {
                closeIndex = index;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Builds the same members as BuildAnonymousInitializer, wrapped as a full `return new { ...
    /// };` statement that replaces the whole regex match.
    /// </summary>
    private static string BuildReturnAnonymous(string entries)
    {
        var parts = new List<string>();
        foreach (var pair in SplitObjectEntries(entries))
        {
            if (!TrySplitObjectEntry(pair, out var key, out var valuePart))
            {
                var trimmed = pair.Trim();
                if (!string.IsNullOrWhiteSpace(trimmed))
                    parts.Add(trimmed);
                continue;
            }

            var value = ConvertJsValueExpression(valuePart);
            parts.Add(FormatAnonymousMemberName(key) + " = " + value);
        }

        return parts.Count == 0
            ? "return new { };"
            : "return new { " + string.Join(", ", parts) + " };";
    }

    /// <summary>
    /// A value that is one whole single-quoted literal is converted directly. Anything else goes
    /// back through TransformExpression, which may rewrite nested literals and strings inside it.
    /// </summary>
    private static string ConvertJsValueExpression(string expression)
    {
        var trimmed = expression.Trim();
        if (TryConvertWholeSingleQuotedJsLiteral(trimmed, out var csharpLiteral))
            return csharpLiteral;

        return TransformExpression(trimmed);
    }

    /// <summary>
    /// Finds the first unescaped `'` after index 0. The text counts as one literal only if it
    /// starts with a quote and that closing quote is its last character. Example: `'a' + 'b'`
    /// closes at index 2 of 9, so it returns false.
    /// </summary>
    private static bool TryConvertWholeSingleQuotedJsLiteral(string expression, out string csharpLiteral)
    {
        csharpLiteral = string.Empty;
        var close = 1;
        while (close < expression.Length && !ClosesStringLiteral(expression, close, '\''))
            close++;
        if (expression.Length < 2 || expression[0] != '\'' || close != expression.Length - 1)
            return false;

        csharpLiteral = ToCSharpString(expression);
        return true;
    }

    /// <summary>
    /// Splits on commas at depth 0, counting `()`, `[]` and `{}` together and skipping quoted text.
    /// Empty segments are dropped. Example: `a: f(1, 2), b: [3, 4]` gives `a: f(1, 2)` and `b: [3,
    /// 4]`.
    /// </summary>
    private static IEnumerable<string> SplitObjectEntries(string inner)
    {
        if (string.IsNullOrWhiteSpace(inner))
            yield break;

        var start = 0;
        var depth = 0;
        var inString = false;
        var stringQuote = '\0';
        for (var index = 0; index < inner.Length; index++)
        {
            var ch = inner[index];
            if (inString)
            {
                if (ClosesStringLiteral(inner, index, stringQuote))
                    inString = false;
                continue;
            }

            if (ch == '"' || ch == '\'')
            {
                inString = true;
                stringQuote = ch;
                continue;
            }

            if (ch is '(' or '[' or '{')
            {
                depth++;
                continue;
            }

            if (ch is ')' or ']' or '}')
            {
                depth--;
                continue;
            }

            if (ch != ',' || depth != 0)
                continue;

            var segment = inner[start..index].Trim();
            if (segment.Length > 0)
                yield return segment;
            start = index + 1;
        }

        var tail = inner[start..].Trim();
        if (tail.Length > 0)
            yield return tail;
    }

    /// <summary>
    /// Splits at the first colon outside quotes, so `a: x ? 1 : 2` gives key `a` and value `x ? 1 :
    /// 2`. Returns false when there is no colon or the key is empty.
    /// </summary>
    private static bool TrySplitObjectEntry(string pair, out string key, out string valuePart)
    {
        key = string.Empty;
        valuePart = string.Empty;
        var inString = false;
        var stringQuote = '\0';
        for (var index = 0; index < pair.Length; index++)
        {
            var ch = pair[index];
            if (inString)
            {
                if (ClosesStringLiteral(pair, index, stringQuote))
                    inString = false;
                continue;
            }

            if (ch == '"' || ch == '\'')
            {
                inString = true;
                stringQuote = ch;
                continue;
            }

            if (ch != ':')
                continue;

            key = pair[..index].Trim();
            valuePart = pair[(index + 1)..].Trim();
            return key.Length > 0;
        }

        return false;
    }

    /// <summary>
    /// True if an opening brace appears outside quoted text. Only `{` is checked.
    /// </summary>
    private static bool ContainsBraceOutsideStrings(string text)
    {
        var inString = false;
        var stringQuote = '\0';
        for (var index = 0; index < text.Length; index++)
        {
            var ch = text[index];
            if (inString)
            {
                if (ClosesStringLiteral(text, index, stringQuote))
                    inString = false;
                continue;
            }

            if (ch == '"' || ch == '\'')
            {
                inString = true;
                stringQuote = ch;
                continue;
            }

            if (ch == '{')
                return true;
        }

        return false;
    }

    private static string FormatAnonymousMemberName(string key)
    {
        return CSharpAnonymousMemberKeywords.Contains(key) || SyntaxFacts.GetKeywordKind(key) != SyntaxKind.None ? "@" + key : key;
    }

    /// <summary>
    /// Every key, and every shorthand entry, must look like an identifier. Any value that starts
    /// with `{` or `[` forces the dictionary form. Quoted keys fail because their first character
    /// is a quote.
    /// </summary>
    private static bool CanUseAnonymousInitializer(string entries)
    {
        foreach (var pair in SplitObjectEntries(entries))
        {
            if (!TrySplitObjectEntry(pair, out var key, out var valuePart))
            {
                var trimmed = pair.Trim();
                if (string.IsNullOrWhiteSpace(trimmed) || IsIdentifierLikePropertyName(trimmed))
                    continue;

                return false;
            }

            if (!IsIdentifierLikePropertyName(key))
                return false;

            var valueTrimmed = valuePart.Trim();
            if (valueTrimmed.StartsWith('{') || valueTrimmed.StartsWith('['))
                return false;
        }

        return true;
    }

    /// <summary>
    /// The first character must be a letter (Unicode included) or `_`, and the rest letters, digits
    /// or `_`. Words in the keyword set are accepted because FormatAnonymousMemberName escapes
    /// them.
    /// </summary>
    private static bool IsIdentifierLikePropertyName(string key)
    {
        if (string.IsNullOrWhiteSpace(key))
            return false;

        if (CSharpAnonymousMemberKeywords.Contains(key))
            return true;

        if (!char.IsLetter(key[0]) && key[0] != '_')
            return false;

        for (var index = 1; index < key.Length; index++)
        {
            var ch = key[index];
            if (!char.IsLetterOrDigit(ch) && ch != '_')
                return false;
        }

        return true;
    }

    /// <summary>
    /// A single-quoted literal is decoded and re-encoded. A double-quoted one is returned
    /// unchanged. Any other text, such as a bare key, is wrapped in quotes. Example: `'a"b'`
    /// becomes `"a\"b"`.
    /// </summary>
    private static string ToCSharpString(string literal)
    {
        if (literal.Length >= 2 && literal[0] == '\'')
            return ToCSharpDoubleQuotedString(DecodeJsSingleQuotedLiteral(literal));
        if (literal.Length >= 2 && literal[0] == '"')
            return literal;
        return ToCSharpDoubleQuotedString(literal);
    }

    /// <summary>
    /// Reads the characters between the first and last ones. `\'`, `\"`, `\\`, `\n`, `\r` and `\t`
    /// are decoded. Any other escape keeps only the character after the backslash. A backslash
    /// right before the closing quote is kept as a literal backslash.
    /// </summary>
    private static string DecodeJsSingleQuotedLiteral(string literal)
    {
        var sb = new System.Text.StringBuilder();
        for (var index = 1; index < literal.Length - 1; index++)
        {
            var ch = literal[index];
            if (ch != '\\')
            {
                sb.Append(ch);
                continue;
            }

            if (index + 1 >= literal.Length - 1)
            {
                sb.Append('\\');
                break;
            }

            var next = literal[++index];
            switch (next)
            {
                case '\'':
                case '"':
                case '\\':
                    sb.Append(next);
                    break;
                case 'n':
                    sb.Append('\n');
                    break;
                case 'r':
                    sb.Append('\r');
                    break;
                case 't':
                    sb.Append('\t');
                    break;
                default:
                    sb.Append(next);
                    break;
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Backslashes are escaped first so the escapes added afterwards are not doubled.
    /// </summary>
    private static string ToCSharpDoubleQuotedString(string text)
    {
        return "\""
            + text.Replace("\\", "\\\\", StringComparison.Ordinal)
                .Replace("\"", "\\\"", StringComparison.Ordinal)
                .Replace("\r", "\\r", StringComparison.Ordinal)
                .Replace("\n", "\\n", StringComparison.Ordinal)
                .Replace("\t", "\\t", StringComparison.Ordinal)
            + "\"";
    }

    /// <summary>
    /// A quote closes the literal only if an even number of backslashes comes before it. Example:
    /// in `'a\\'` the final quote closes, while in `'a\'` it does not.
    /// </summary>
    private static bool ClosesStringLiteral(string text, int index, char stringQuote)
    {
        if (text[index] != stringQuote)
            return false;

        var backslashes = 0;
        for (var i = index - 1; i >= 0 && text[i] == '\\'; i--)
            backslashes++;
        return backslashes % 2 == 0;
    }

    /// <summary>
    /// Starts at depth 1 and returns the text up to the matching `}`. Quoted text is skipped, and
    /// `//` comments are skipped to the end of the line so braces in them don't count. If the block
    /// never closes, everything after startIndex is returned.
    /// </summary>
    private static string ExtractBalancedBlock(string source, int startIndex)
    {
        var depth = 1;
        var index = startIndex;
        var inString = false;
        var stringQuote = '\0';
        while (index < source.Length && depth > 0)
        {
            var ch = source[index];
            if (inString)
            {
                if (ClosesStringLiteral(source, index, stringQuote))
                    inString = false;
            }
            else if (ch == '"' || ch == '\'')
            {
                inString = true;
                stringQuote = ch;
            }
            else if (ch == '/' && index + 1 < source.Length && source[index + 1] == '/')
            {
                // Jumps to the newline itself, and the next pass handles and steps past it.
                // Without a newline, the scan ends.
                var lineEnd = source.IndexOf('\n', index);
                index = lineEnd < 0 ? source.Length : lineEnd;
                continue;
            }
            else if (ch == '{')
                depth++;
            else if (ch == '}')
            {
                depth--;
                if (depth == 0)
                    return TrimExtractedBlock(source[startIndex..index]);
            }

            index++;
        }

        return TrimExtractedBlock(source[startIndex..]);
    }

    /// <summary>
    /// Trims trailing whitespace and only leading newline characters. The first line's leading
    /// spaces are kept so TransformBody can still measure its indent.
    /// </summary>
    private static string TrimExtractedBlock(string block)
    {
        var end = block.TrimEnd();
        var start = 0;
        while (start < end.Length && end[start] is '\n' or '\r')
            start++;
        return end[start..];
    }

    /// <summary>
    /// Group 1 is the variable name after `ctx.vars.`, starting with a letter or underscore.
    /// </summary>
    [GeneratedRegex(@"\bctx\.vars\.([\p{L}_][\p{L}\p{N}_]*)", RegexOptions.CultureInvariant)]
    private static partial Regex VarsReadPattern();

    /// <summary>
    /// Like VarsReadPattern, but it also takes the `=` after the name. With `==` it takes just the
    /// first `=`, which is written back unchanged.
    /// </summary>
    [GeneratedRegex(@"\bctx\.vars\.([\p{L}_][\p{L}\p{N}_]*)\s*=", RegexOptions.CultureInvariant)]
    private static partial Regex VarsAssignPattern();

    /// <summary>
    /// Group 1 is the capitalised namespace prefix with its dot. Group 2 is a method name that
    /// starts lowercase and is directly followed by `(`.
    /// </summary>
    [GeneratedRegex(@"\b(ctx\.(?:Text|Flow|Num|Http|File|List|Time|Crypto|Ui|Sys|Path)\.)([a-z][\w]*)\(", RegexOptions.CultureInvariant)]
    private static partial Regex ApiMethodPattern();

    /// <summary>
    /// Group 1 is the object body, which cannot contain `}`. The statement must end in `};`.
    /// </summary>
    [GeneratedRegex(@"return \{([^}]*)\};", RegexOptions.CultureInvariant)]
    private static partial Regex ReturnObjectPattern();

    [GeneratedRegex(@"'(?:\\.|[^'\\])*'", RegexOptions.CultureInvariant)]
    private static partial Regex SingleQuotedStringPattern();

    /// <summary>JS <c>===</c> / <c>!==</c> outside string literals; group 1 is the C# operator.</summary>
    [GeneratedRegex(@"'(?:\\.|[^'\\])*'|""(?:\\.|[^""\\])*""|([!=]=)=", RegexOptions.CultureInvariant)]
    private static partial Regex StrictEqualityPattern();

    /// <summary>
    /// Lowercase JavaScript API prefixes and their PascalCase C# forms. Among the `Math` members,
    /// only `max` is mapped.
    /// </summary>
    private static readonly (string Js, string CSharp)[] DirectApiMappings =
    {
        ("ctx.text.", "ctx.Text."),
        ("ctx.flow.", "ctx.Flow."),
        ("ctx.num.", "ctx.Num."),
        ("ctx.http.", "ctx.Http."),
        ("ctx.file.", "ctx.File."),
        ("ctx.list.", "ctx.List."),
        ("ctx.time.", "ctx.Time."),
        ("ctx.crypto.", "ctx.Crypto."),
        ("ctx.ui.", "ctx.Ui."),
        ("ctx.sys.", "ctx.Sys."),
        ("ctx.path.", "ctx.Path."),
        ("ctx.delay(", "ctx.Delay("),
        ("ctx.notify(", "ctx.Notify("),
        ("ctx.log(", "ctx.Log("),
        ("ctx.runStep(", "ctx.RunStep("),
        ("ctx.runSp(", "ctx.RunSp("),
        ("ctx.eval(", "ctx.Eval("),
        ("ctx.interpolate(", "ctx.Interpolate("),
        ("ctx.httpGet(", "ctx.HttpGet("),
        ("ctx.coerceItems(", "ctx.CoerceItems("),
        ("Math.max(", "Math.Max("),
    };

    /// <summary>
    /// Group 1 is the `=` and its spacing. Group 2 lazily takes the source expression up to
    /// `.split`, and cannot contain `?` or `;`, so it does not run across a ternary or statement.
    /// The regex literal is matched as text.
    /// </summary>
    [GeneratedRegex(@"(=\s*)([^?;]+?)\.split\(/\[\\r\\n,\]\+/\)\.filter\(Boolean\)", RegexOptions.CultureInvariant)]
    private static partial Regex CoerceItemsAssignSplitPattern();

    /// <summary>
    /// The backreference requires the same token in the test, the split and the else branch.
    /// </summary>
    [GeneratedRegex(@"typeof ([^ ]+) === 'string' \? \1\.split\(/\[\\r\\n,\]\+/\)\.filter\(Boolean\) : \1", RegexOptions.CultureInvariant)]
    private static partial Regex CoerceItemsTypeCheckPattern();

    [GeneratedRegex(@"([^\s?]+) is string \? \1\.split\(/\[\\r\\n,\]\+/\)\.filter\(Boolean\) : \1", RegexOptions.CultureInvariant)]
    private static partial Regex CoerceItemsIsStringTernaryPattern();

    /// <summary>
    /// Matches a name that starts with two underscores, followed by a member access.
    /// </summary>
    [GeneratedRegex(@"\b(__[A-Za-z0-9_]+)\.([A-Za-z_][\w]*)\b", RegexOptions.CultureInvariant)]
    private static partial Regex TempDictionaryAccessPattern();

    [GeneratedRegex(@"\b(else\s+)?if\s*\(\s*""""\s*\)", RegexOptions.CultureInvariant)]
    private static partial Regex EmptyStringBooleanConditionPattern();

    /// <summary>
    /// Names that always get an `@` prefix as anonymous members and are also accepted as
    /// identifier-like keys.
    /// </summary>
    private static readonly HashSet<string> CSharpAnonymousMemberKeywords = new(StringComparer.Ordinal)
    {
        "char", "bool", "byte", "sbyte", "short", "ushort", "int", "uint", "long", "ulong",
        "float", "double", "decimal", "string", "object", "void", "return", "case", "switch",
        "break", "default", "class", "struct", "enum", "new",
    };
}
