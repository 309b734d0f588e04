/*
 * Translates a small expression language into C# source text: braced or bare variable names,
 * number and quoted literals, true/false, and arithmetic, comparison and logical operators. Each
 * entry point builds a Parser, which tokenizes lazily with one token of lookahead and descends
 * from the lowest to the highest precedence. It builds Expr values that pair emitted text with a
 * precedence level, and Wrap uses those levels to add parentheses only where the emitted C# needs
 * them. Unsupported input throws ParseRejectException inside the parser, which the entry points
 * turn into a false result, and variables resolve through CompiledVarRegistry to properties on a
 * local named v.
 */
using System;
using System.Linq;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Core.Compilation;

/// <summary>
/// 把「单纯算变量/字面量」的表达式(`{var} + 1`、`{a} > 0`、`{n} % 2 == 0`、
/// `{a} > 0 &amp;&amp; {b} < 10`、`-{n}`)翻译成原生 C# 表达式片段,
/// 让 if / repeat 这类判断替换值能直接落成 `(v.If1 + 1) > 0` 这种零解释开销代码。
/// 任一非支持 token(函数调用、转换器/格式说明符、未知变量等) → 返回 false,
/// 让 caller 退回原 StepExpression 路径 —— 这是刻意保守:括号/优先级用显式括号表达。
/// </summary>
internal static class NativeExprCodegen
{
    /// <summary>
    /// Higher numbers bind tighter and only their order matters: Wrap parenthesizes a child whose
    /// level is below what its parent requires.
    /// </summary>
    private const int PrecOr = 10;
    private const int PrecAnd = 20;
    private const int PrecComparison = 30;
    private const int PrecAdd = 40;
    private const int PrecMul = 50;
    private const int PrecUnary = 60;
    private const int PrecPrimary = 70;

    public static bool TryEmitBoolean(string expression, CompiledVarRegistry registry, out string csharp)
    {
        // csharp stays empty on every false return, including the rejects caught below.
        csharp = string.Empty;
        if (registry is null || string.IsNullOrWhiteSpace(expression))
        {
            return false;
        }

        try
        {
            var parser = new Parser(expression, registry, numericOnly: false);
            // A full parse can still stop early: "{a} < {b} < {c}" ends after one comparison,
            // leaving "<" as the current token, so the End check rejects it.
            var emitted = parser.ParseBoolean();
            if (parser.Peek().Kind != TokenKind.End)
            {
                return false;
            }

            csharp = emitted;
            return true;
        }
        catch (ParseRejectException)
        {
            return false;
        }
    }

    /// <summary>把表达式当作数值(Int64)上下文翻译:只接受数值类型的变量,表达式后还有剩余 token 则拒绝。</summary>
    public static bool TryEmitInt64(string expression, CompiledVarRegistry registry, out string csharp)
    {
        csharp = string.Empty;
        if (registry is null || string.IsNullOrWhiteSpace(expression)) return false;

        try
        {
            var parser = new Parser(expression, registry, numericOnly: true);
            // Parsing starts at the additive level, so a top-level comparison or && is left
            // unconsumed and rejected by the End check.
            csharp = parser.ParseInt64();
            if (parser.Peek().Kind != TokenKind.End) return false;
            return true;
        }
        catch (ParseRejectException)
        {
            return false;
        }
    }

    // ---- 输出 ----

    private static string Wrap(Expr expr, int parentPrec) =>
        expr.Prec >= parentPrec ? expr.Text : "(" + expr.Text + ")";

    // ---- 词法 ----

    private sealed class ParseRejectException : Exception
    {
    }

    private enum TokenKind
    {
        /// <summary>
        /// End marks the end of the text, and inside ReadOperator it also means that no
        /// two-character operator matched.
        /// </summary>
        End,
        Number,
        String,
        Identifier,
        True,
        False,
        Plus,
        Minus,
        Star,
        Slash,
        Percent,
        EqEq,
        NotEq,
        Lt,
        Gt,
        LtEq,
        GtEq,
        AndAnd,
        OrOr,
        Bang,
        LParen,
        RParen,
    }

    private readonly record struct Token(TokenKind Kind, string Text);

    /// <summary>
    /// Text is the emitted C# fragment and Prec the level of its outermost operator, or PrecPrimary
    /// for literals, variables and parenthesized input.
    /// </summary>
    private readonly record struct Expr(string Text, int Prec);

    // ---- 递归下降语法分析器 ----

    /// <summary>遇到不认识的 token、未知变量或非支持类型 → 抛 <see cref="ParseRejectException"/>。</summary>
    private sealed class Parser
    {
        private readonly string _text;
        private readonly CompiledVarRegistry _registry;
        private readonly bool _numericOnly;
        /// <summary>
        /// Index of the next unread character; the token before it is already held in _current.
        /// </summary>
        private int _pos;
        /// <summary>
        /// One-token lookahead: the parse methods decide by looking at _current and consume it with
        /// Advance.
        /// </summary>
        private Token _current;

        public Parser(string text, CompiledVarRegistry registry, bool numericOnly)
        {
            _text = text;
            _registry = registry;
            _numericOnly = numericOnly;
            // The first token is read eagerly so Peek always has a current token; a bad first
            // character rejects here, still inside the try of the entry points.
            _current = ReadToken();
        }

        public Token Peek() => _current;

        public string ParseBoolean() => ParseOr().Text;

        public string ParseInt64() => ParseAdd().Text;

        private Expr ParseOr()
        {
            var left = ParseAnd();
            while (Match(TokenKind.OrOr))
            {
                var right = ParseAnd();
                // || and && are associative, so both sides wrap at the same level and "({a} ||
                // {b}) || {c}" emits with no parentheses.
                left = new Expr(Wrap(left, PrecOr) + " || " + Wrap(right, PrecOr), PrecOr);
            }

            return left;
        }

        private Expr ParseAnd()
        {
            var left = ParseNot();
            while (Match(TokenKind.AndAnd))
            {
                var right = ParseNot();
                left = new Expr(Wrap(left, PrecAnd) + " && " + Wrap(right, PrecAnd), PrecAnd);
            }

            return left;
        }

        private Expr ParseNot()
        {
            if (Match(TokenKind.Bang))
            {
                var operand = ParseNot();
                // Because ! sits below comparison, "!{n} > 0" parses as the negation of the whole
                // comparison; its Prec 30 is below PrecUnary, so the output is "!(… > 0)" and
                // keeps that meaning under C#'s tighter-binding !.
                return new Expr("!" + Wrap(operand, PrecUnary), PrecUnary);
            }

            return ParseComparison();
        }

        private Expr ParseComparison()
        {
            var left = ParseAdd();
            // Comparisons don't chain: after one operator and its right operand the method
            // returns, leaving any further comparison for the End check to reject.
            if (_current.Kind is TokenKind.EqEq or TokenKind.NotEq or TokenKind.Lt or TokenKind.Gt or TokenKind.LtEq or TokenKind.GtEq)
            {
                var op = _current.Kind switch
                {
                    TokenKind.EqEq => "==",
                    TokenKind.NotEq => "!=",
                    TokenKind.Lt => "<",
                    TokenKind.Gt => ">",
                    TokenKind.LtEq => "<=",
                    TokenKind.GtEq => ">=",
                    _ => throw new ParseRejectException(),
                };
                Advance();
                var right = ParseAdd();
                return new Expr($"{Wrap(left, PrecComparison)} {op} {Wrap(right, PrecComparison)}", PrecComparison);
            }

            return left;
        }

        private Expr ParseAdd()
        {
            var left = ParseMul();
            while (_current.Kind is TokenKind.Plus or TokenKind.Minus)
            {
                var op = _current.Kind == TokenKind.Plus ? "+" : "-";
                Advance();
                var right = ParseMul();
                // The right operand wraps one level higher, so "{a} - ({b} - {c})" keeps its
                // parentheses because the inner Expr has Prec 40, below the required 41. The left
                // side needs none because + and - group left to right.
                left = new Expr($"{Wrap(left, PrecAdd)} {op} {Wrap(right, PrecAdd + 1)}", PrecAdd);
            }

            return left;
        }

        private Expr ParseMul()
        {
            var left = ParseUnary();
            while (_current.Kind is TokenKind.Star or TokenKind.Slash or TokenKind.Percent)
            {
                var op = _current.Kind switch
                {
                    TokenKind.Star => "*",
                    TokenKind.Slash => "/",
                    TokenKind.Percent => "%",
                    _ => throw new ParseRejectException(),
                };
                Advance();
                var right = ParseUnary();
                // The same rule applies to *, / and %: "{a} / ({b} * {c})" keeps its parentheses.
                left = new Expr($"{Wrap(left, PrecMul)} {op} {Wrap(right, PrecMul + 1)}", PrecMul);
            }

            return left;
        }

        private Expr ParseUnary()
        {
            if (Match(TokenKind.Minus))
            {
                var operand = ParseUnary();
                // Wrapping at PrecUnary + 1 parenthesizes a nested negation, so "- -{n}" emits
                // "-(-…)" rather than "--…", which C# would read as the decrement operator.
                return new Expr("-" + Wrap(operand, PrecUnary + 1), PrecUnary);
            }

            return ParsePrimary();
        }

        private Expr ParsePrimary()
        {
            switch (_current.Kind)
            {
                case TokenKind.Number:
                case TokenKind.String:
                {
                    var text = _current.Text;
                    Advance();
                    // Number and string tokens are emitted verbatim, quotes and escapes included.
                    return new Expr(text, PrecPrimary);
                }
                case TokenKind.True:
                    Advance();
                    return new Expr("true", PrecPrimary);
                case TokenKind.False:
                    Advance();
                    return new Expr("false", PrecPrimary);
                case TokenKind.Identifier:
                {
                    var key = _current.Text;
                    Advance();
                    // Braced and bare names arrive as the same Identifier kind, and both must
                    // resolve in the registry.
                    return new Expr(EmitVar(key), PrecPrimary);
                }
                case TokenKind.LParen:
                {
                    Advance();
                    // The inner Expr is returned without parentheses, and Wrap re-adds them only
                    // where its precedence requires, so "({a})" emits just the variable.
                    var inner = ParseOr();
                    Expect(TokenKind.RParen);
                    return inner;
                }
                default:
                    throw new ParseRejectException();
            }
        }

        private string EmitVar(string varKey)
        {
            // An unknown key rejects the whole expression.
            if (!_registry.TryGetBinding(varKey, out var binding))
            {
                throw new ParseRejectException();
            }

            // Numeric mode demands an Int or Real variable; boolean mode accepts any type except
            // None and Struct.
            if (_numericOnly)
            {
                if (binding.VarType != ActionVarType.Int && binding.VarType != ActionVarType.Real)
                {
                    throw new ParseRejectException();
                }
            }
            else if (binding.VarType == ActionVarType.None || binding.VarType == ActionVarType.Struct)
            {
                throw new ParseRejectException();
            }

            // The emitted name refers to the local v that the generated Run method binds to its
            // Vars class.
            return "v." + binding.PropertyName;
        }

        private bool Match(TokenKind kind)
        {
            if (_current.Kind != kind)
            {
                return false;
            }

            Advance();
            return true;
        }

        private void Expect(TokenKind kind)
        {
            if (_current.Kind != kind)
            {
                throw new ParseRejectException();
            }

            Advance();
        }

        private void Advance() => _current = ReadToken();

        private Token ReadToken()
        {
            // Whitespace between tokens is skipped, so "{a}>0" and "{a} > 0" tokenize alike.
            SkipWhitespace();
            if (_pos >= _text.Length)
            {
                return new Token(TokenKind.End, string.Empty);
            }

            var ch = _text[_pos];
            switch (ch)
            {
                case '{':
                {
                    // A braced key runs to the first closing brace, and the text between is
                    // trimmed, so "{ a }" yields key "a", which must then pass IsIdentifier.
                    var end = _text.IndexOf('}', _pos + 1);
                    if (end < 0)
                    {
                        throw new ParseRejectException();
                    }

                    var key = _text.Substring(_pos + 1, end - _pos - 1).Trim();
                    if (!IsIdentifier(key))
                    {
                        throw new ParseRejectException();
                    }

                    _pos = end + 1;
                    return new Token(TokenKind.Identifier, key);
                }
                case '"':
                case '\'':
                    return ReadString(ch);
                default:
                    if (char.IsDigit(ch))
                    {
                        return ReadNumber();
                    }

                    // A bare word such as x or x.y is also read as a name and looked up like a
                    // braced one; only lowercase true and false become literals.
                    if (IsIdentifierStart(ch))
                    {
                        return ReadIdentifier();
                    }

                    return ReadOperator();
            }
        }

        private Token ReadString(char quote)
        {
            var start = _pos;
            _pos++;
            while (_pos < _text.Length)
            {
                var c = _text[_pos];
                // A backslash skips itself and the next character, so an escaped quote doesn't
                // close the string.
                if (c == '\\' && _pos + 1 < _text.Length)
                {
                    _pos += 2;
                    continue;
                }

                if (c == quote)
                {
                    // More than one character in single quotes is no C# char literal; the evaluator takes it.
                    if (quote == '\'' && _pos - start > 2)
                    {
                        // _pos - start is 2 for 'a', which is accepted, and 3 for 'ab' or '\n',
                        // which are rejected.
                        throw new ParseRejectException();
                    }

                    var text = _text.Substring(start, _pos + 1 - start);
                    _pos++;
                    return new Token(TokenKind.String, text);
                }

                _pos++;
            }

            // Reaching the end of the text without a closing quote rejects.
            throw new ParseRejectException();
        }

        private Token ReadNumber()
        {
            var start = _pos;
            // Digits and dots are taken as one run with no format check, and there is no sign:
            // "-1" is a unary minus applied to 1.
            while (_pos < _text.Length && (char.IsDigit(_text[_pos]) || _text[_pos] == '.'))
            {
                _pos++;
            }

            return new Token(TokenKind.Number, _text.Substring(start, _pos - start));
        }

        private Token ReadIdentifier()
        {
            var start = _pos;
            while (_pos < _text.Length && IsIdentifierPart(_text[_pos]))
            {
                _pos++;
            }

            var text = _text.Substring(start, _pos - start);
            return text switch
            {
                "true" => new Token(TokenKind.True, text),
                "false" => new Token(TokenKind.False, text),
                _ => new Token(TokenKind.Identifier, text),
            };
        }

        private Token ReadOperator()
        {
            // Two-character operators are tried first so "<=" isn't read as "<" followed by "=".
            if (_pos + 1 < _text.Length)
            {
                var two = _text.Substring(_pos, 2);
                var kind = two switch
                {
                    "==" => TokenKind.EqEq,
                    "!=" => TokenKind.NotEq,
                    "<=" => TokenKind.LtEq,
                    ">=" => TokenKind.GtEq,
                    "&&" => TokenKind.AndAnd,
                    "||" => TokenKind.OrOr,
                    _ => TokenKind.End,
                };
                if (kind != TokenKind.End)
                {
                    _pos += 2;
                    return new Token(kind, two);
                }
            }

            // A lone '=', '&' or '|', or any other character not listed, rejects.
            var single = _text[_pos++];
            return single switch
            {
                '+' => new Token(TokenKind.Plus, "+"),
                '-' => new Token(TokenKind.Minus, "-"),
                '*' => new Token(TokenKind.Star, "*"),
                '/' => new Token(TokenKind.Slash, "/"),
                '%' => new Token(TokenKind.Percent, "%"),
                '<' => new Token(TokenKind.Lt, "<"),
                '>' => new Token(TokenKind.Gt, ">"),
                '(' => new Token(TokenKind.LParen, "("),
                ')' => new Token(TokenKind.RParen, ")"),
                '!' => new Token(TokenKind.Bang, "!"),
                _ => throw new ParseRejectException(),
            };
        }

        private void SkipWhitespace()
        {
            while (_pos < _text.Length && char.IsWhiteSpace(_text[_pos]))
            {
                _pos++;
            }
        }

        private static bool IsIdentifierStart(char ch) => char.IsLetter(ch) || ch == '@' || ch == '_';

        private static bool IsIdentifierPart(char ch) => char.IsLetterOrDigit(ch) || ch == '.' || ch == '_';

        /// <summary>
        /// Used for braced keys; the first character must be a start character, and every
        /// character, the first included, must be a part character.
        /// </summary>
        private static bool IsIdentifier(string value) =>
            !string.IsNullOrEmpty(value) &&
            IsIdentifierStart(value[0]) &&
            value.All(IsIdentifierPart);
    }
}
