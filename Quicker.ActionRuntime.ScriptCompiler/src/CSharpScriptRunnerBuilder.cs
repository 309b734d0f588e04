/*
 * Wraps a user statement body into a C# script that returns a runner delegate, and pulls that body
 * back out of such a script for preview. WrapBody normalizes the body's line endings and trailing
 * whitespace, then places it inside a lambda assigned to __runner, after a fixed set of using
 * directives. ExtractRunnerBody finds the "__runner = ctx =>" marker, brace-matches the lambda and
 * passes the inner text to NormalizeSnippet. NormalizeSnippet drops an enclosing brace pair, blank
 * lines and boilerplate return lines. Whenever the marker or the lambda's braces cannot be found,
 * the whole trimmed script is normalized instead.
 */
using System.Linq;

namespace Quicker.ActionRuntime.ScriptCompiler;

public static class CSharpScriptRunnerBuilder
{
    public static string WrapBody(string body)
    {
        // A null or whitespace body becomes empty, so the lambda holds only the appended return
        // null.
        var normalizedBody = string.IsNullOrWhiteSpace(body) ? string.Empty : NormalizeEmbeddedBody(body);
        // The appended return null lets a body with no return of its own still compile as a
        // value-returning lambda. The final return statement makes the delegate itself the
        // script's result. The lambda header text here must keep matching the marker in
        // ExtractRunnerBody.
        return "using System;\r\n"
               + "using System.Collections;\r\n"
               + "using System.Collections.Generic;\r\n"
               + "using System.Data;\r\n"
               + "using System.Linq;\r\n"
               + "using Quicker.ActionRuntime.Scripting;\r\n"
               + "\r\n"
               + "Func<ScriptContextFacade, object?> __runner = ctx =>\r\n"
               + "{\r\n"
               + normalizedBody + "\r\n  return null;\r\n};\r\nreturn __runner;";
    }

    /// <summary>从编译产物中剥出 __runner 的花括号内正文（用于预览展示）；无法识别时返回整段脚本。</summary>
    public static string ExtractRunnerBody(string csharpScript)
    {
        if (string.IsNullOrWhiteSpace(csharpScript))
        {
            return "(no C# output)";
        }

        // This must match WrapBody's output exactly, spacing included; otherwise every call takes
        // the whole-script fallback.
        const string marker = "__runner = ctx =>";
        var markerIndex = csharpScript.IndexOf(marker, System.StringComparison.Ordinal);
        if (markerIndex < 0)
        {
            return NormalizeSnippet(csharpScript.Trim());
        }

        // The first brace after the marker is taken as the lambda's opening brace.
        var openBrace = csharpScript.IndexOf('{', markerIndex);
        if (openBrace < 0)
        {
            return NormalizeSnippet(csharpScript.Trim());
        }

        // 字符串字面量与 // 注释内的括号不计层级；反斜杠转义字符串中的下一个字符。
        var depth = 0;
        var inString = false;
        for (var i = openBrace; i < csharpScript.Length; i++)
        {
            if (inString)
            {
                if (csharpScript[i] == '\\')
                {
                    // Skipping the escaped character keeps \" from ending the string.
                    i++;
                }
                else if (csharpScript[i] == '"')
                {
                    inString = false;
                }
            }
            else if (csharpScript[i] == '"')
            {
                inString = true;
            }
            else if (csharpScript[i] == '/' && i + 1 < csharpScript.Length && csharpScript[i + 1] == '/')
            {
                var lineEnd = csharpScript.IndexOf('\n', i);
                // The loop's i++ then steps past the newline, so braces inside a line comment
                // never change depth.
                i = lineEnd < 0 ? csharpScript.Length : lineEnd;
            }
            else if (csharpScript[i] == '{')
            {
                // The scan starts on openBrace itself, so depth becomes 1 on the first iteration.
                depth++;
            }
            else if (csharpScript[i] == '}')
            {
                depth--;
                if (depth == 0)
                {
                    // The range excludes both braces, e.g. "{ x = 1; }" yields " x = 1; " before
                    // normalizing.
                    var block = csharpScript[(openBrace + 1)..i];
                    return NormalizeSnippet(block);
                }
            }
        }

        // Reached when the braces never balance back to zero.
        return NormalizeSnippet(csharpScript.Trim());
    }

    /// <summary>
    /// 将正文标准化：<br/>
    /// 1. 去掉委托外层包裹的大括号<br/>
    /// 2. 逐行去除行尾空白<br/>
    /// 3. 过滤掉纯引擎生成的返回语句（return new { }; / return null; 等）
    /// </summary>
    private static string NormalizeSnippet(string block)
    {
        // Replacing \r\n before a lone \r makes every line break exactly one \n for the later
        // split.
        var text = block.Replace("\r\n", "\n", System.StringComparison.Ordinal)
            .Replace('\r', '\n')
            .Trim();

        // TryUnwrapOuterBraces also checks that the first brace closes at the last character, so
        // text like "{a}{b}" is left as is.
        if (text.StartsWith("{", System.StringComparison.Ordinal)
            && text.EndsWith("}", System.StringComparison.Ordinal)
            && TryUnwrapOuterBraces(text, out var inner))
        {
            text = inner;
        }

        var lines = text.Split('\n')
            .Select(line => line.TrimEnd())
            .Where(line => !IsIgnorableSnippetLine(line))
            .ToArray();

        // If every line was filtered out, for example a body of only "return null;", a placeholder
        // is returned.
        return lines.Length == 0 ? "(no statements)" : string.Join("\n", lines);
    }

    /// <summary>过滤掉引擎返回语句及纯空白行。</summary>
    private static bool IsIgnorableSnippetLine(string line)
    {
        if (string.IsNullOrWhiteSpace(line))
        {
            return true;
        }

        var trimmed = line.Trim();
        // 过滤所有以 return new { ... 开头的行（包括多行 return new {\n ... } 的起始行）
        if (trimmed.StartsWith("return new {", System.StringComparison.Ordinal))
        {
            return true;
        }

        // Matches are exact after trimming, so a line such as "return null; // done" is kept.
        return trimmed.Equals("return null;", System.StringComparison.Ordinal)
            || trimmed.Equals("return {};", System.StringComparison.Ordinal)
            || trimmed.Equals("return new { };", System.StringComparison.Ordinal)
            || trimmed.Equals("return new {};", System.StringComparison.Ordinal);
    }

    private static bool TryUnwrapOuterBraces(string text, out string inner)
    {
        inner = string.Empty;
        if (text.Length < 2 || text[0] != '{' || text[^1] != '}')
        {
            return false;
        }

        var depth = 0;
        for (var i = 0; i < text.Length; i++)
        {
            if (text[i] == '{')
            {
                depth++;
            }
            else if (text[i] == '}')
            {
                depth--;
                // Depth reaching zero before the last character means the outer braces are not a
                // single pair.
                if (depth == 0 && i != text.Length - 1)
                {
                    return false;
                }
            }
        }

        inner = text[1..^1].Trim();
        return true;
    }

    private static string NormalizeEmbeddedBody(string body)
    {
        // Only line ends are trimmed; leading indentation and interior blank lines are kept, and
        // nothing is filtered as NormalizeSnippet does.
        var normalized = body.Replace("\r\n", "\n", System.StringComparison.Ordinal)
            .Replace('\r', '\n')
            .TrimEnd();

        return string.Join(
            "\n",
            normalized.Split('\n').Select(line => line.TrimEnd()));
    }
}
