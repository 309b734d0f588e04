// Stand-in for the expression-evaluation library the runtime was written against, which cannot be had here.
// Only the members the runtime uses are present; Roslyn scripting (CSharpScript) compiles and runs the code.
using System.Collections.Concurrent;
using System.Dynamic;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Scripting;

namespace Z.Expressions;

/// <summary>
/// Evaluates a C# expression, or statement code that ends with <c>return</c>. The members of a variable bag
/// (a <see cref="DynamicObject"/> or an <c>IDictionary&lt;string, object&gt;</c> such as <see cref="ExpandoObject"/>)
/// that the code names are bound as locals (typed by their value, else <c>dynamic</c>); locals whose value
/// changed are written back through the bag. Compiled code is cached per text and bound member names/types.
/// </summary>
public class EvalContext
{
    private static readonly CSharpParseOptions ScriptParseOptions = new(kind: SourceCodeKind.Script);
    private static readonly ConcurrentDictionary<string, Func<object?[], object?>> SharedCache = new();
    private static readonly ConcurrentDictionary<string, string[]> IdentifierCache = new();
    private readonly ConcurrentDictionary<string, Func<object?[], object?>> _localCache = new();
    private ScriptOptions _options = ScriptOptions.Default
        .AddReferences(typeof(Enumerable).Assembly, typeof(Regex).Assembly, typeof(DynamicObject).Assembly,
            typeof(Microsoft.CSharp.RuntimeBinder.Binder).Assembly)
        .AddImports("System", "System.Collections.Generic", "System.IO", "System.Linq", "System.Text",
            "System.Text.RegularExpressions");

    /// <summary>Keeps compiled code in this context instead of the process-wide cache.</summary>
    public bool UseLocalCache { get; set; }

    /// <summary>Makes the type's namespace (and so its extension methods) and assembly known to evaluated code.</summary>
    public void RegisterType(Type type)
    {
        _options = _options.AddReferences(type.Assembly).AddImports(type.Namespace ?? "System");
    }

    public object? Execute(string code) => Execute(code, null);

    public object? Execute(string code, object? bag)
    {
        var names = new List<string>();
        var values = new List<object?>();
        foreach (var name in IdentifierCache.GetOrAdd(code, CollectIdentifiers))
        {
            if (bag is not null && TryGetMember(bag, name, out var value))
            {
                names.Add(name);
                values.Add(value);
            }
        }

        var key = new StringBuilder(code);
        for (var i = 0; i < names.Count; i++)
        {
            key.Append('\n').Append(names[i]).Append(':').Append(values[i]?.GetType().AssemblyQualifiedName);
        }

        var run = (UseLocalCache ? _localCache : SharedCache).GetOrAdd(key.ToString(), _ => Compile(code, names, values));
        var args = values.ToArray();
        try
        {
            return run(args);
        }
        finally
        {
            for (var i = 0; i < names.Count; i++)
            {
                if (!ReferenceEquals(args[i], values[i]) && !Equals(args[i], values[i]))
                {
                    SetMember(bag!, names[i], args[i]);
                }
            }
        }
    }

    private Func<object?[], object?> Compile(string code, List<string> names, List<object?> values)
    {
        var expression = SyntaxFactory.ParseExpression(code);
        var isExpression = !expression.GetDiagnostics().Any(d => d.Severity == DiagnosticSeverity.Error)
            && expression.FullSpan.Length == code.Length;
        var bodies = isExpression ? new[] { "return " + code + ";", code + ";\nreturn null;" } : new[] { code + "\nreturn null;" };
        CompilationErrorException? firstError = null;
        foreach (var typed in new[] { true, false })
        {
            var references = new HashSet<Assembly>();
            var prologue = new StringBuilder();
            var epilogue = new StringBuilder();
            for (var i = 0; i < names.Count; i++)
            {
                var typeName = typed && values[i] is { } value ? TypeName(value.GetType(), references) : null;
                prologue.Append(typeName is null ? $"dynamic {names[i]} = __v[{i}];\n" : $"{typeName} {names[i]} = ({typeName})__v[{i}];\n");
                epilogue.Append($"__v[{i}] = {names[i]};\n");
            }

            foreach (var body in bodies)
            {
                var source = "(System.Func<object[], object>)(__v => {\n" + prologue + "try {\n" + body
                    + "\n} finally {\n" + epilogue + "}\n})";
                try
                {
                    return CSharpScript.EvaluateAsync<Func<object?[], object?>>(source, _options.AddReferences(references))
                        .GetAwaiter().GetResult();
                }
                catch (CompilationErrorException ex)
                {
                    firstError ??= ex;
                }
            }
        }

        throw firstError!;
    }

    private static string[] CollectIdentifiers(string code)
    {
        var root = CSharpSyntaxTree.ParseText(code, ScriptParseOptions).GetRoot();
        var declared = root.DescendantNodes().Select(node => node switch
        {
            VariableDeclaratorSyntax v => v.Identifier.ValueText,
            ParameterSyntax p => p.Identifier.ValueText,
            ForEachStatementSyntax f => f.Identifier.ValueText,
            SingleVariableDesignationSyntax s => s.Identifier.ValueText,
            _ => null
        }).Where(name => name is not null).ToHashSet(StringComparer.Ordinal);
        return root.DescendantNodes().OfType<IdentifierNameSyntax>()
            .Where(id => !(id.Parent is MemberAccessExpressionSyntax m && m.Name == id) && id.Parent is not MemberBindingExpressionSyntax)
            .Select(id => id.Identifier.ValueText)
            .Where(name => !declared.Contains(name))
            .Distinct(StringComparer.Ordinal)
            .ToArray();
    }

    private static string? TypeName(Type type, HashSet<Assembly> references)
    {
        if (!type.IsVisible || type.IsPointer || type.IsByRef || (type.IsNested && type.IsGenericType) || type.Assembly.IsDynamic || type.Assembly.Location.Length == 0)
        {
            return null;
        }

        references.Add(type.Assembly);
        if (type.IsArray)
        {
            var element = TypeName(type.GetElementType()!, references);
            return element is null ? null : element + "[" + new string(',', type.GetArrayRank() - 1) + "]";
        }

        var name = type.IsNested ? TypeName(type.DeclaringType!, references) + "." + type.Name : "global::" + type.FullName;
        if (!type.IsGenericType)
        {
            return name;
        }

        var arguments = type.GetGenericArguments().Select(t => TypeName(t, references)).ToArray();
        return arguments.Any(a => a is null) ? null : name[..name.IndexOf('`')] + "<" + string.Join(", ", arguments) + ">";
    }

    private static bool TryGetMember(object bag, string name, out object? value)
    {
        switch (bag)
        {
            case IDictionary<string, object?> dictionary:
                return dictionary.TryGetValue(name, out value);
            case DynamicObject dynamicObject:
                return dynamicObject.TryGetMember(new MemberGetter(name), out value);
            // Any bag that is neither a string-keyed dictionary nor a DynamicObject binds no names
            // in this stub, unlike Z.Expressions, which also reads the members of ordinary objects
            // such as anonymous types.
            default:
                value = null;
                return false;
        }
    }

    private static void SetMember(object bag, string name, object? value)
    {
        if (bag is IDictionary<string, object?> dictionary)
        {
            dictionary[name] = value;
        }
        else
        {
            ((DynamicObject)bag).TrySetMember(new MemberSetter(name), value);
        }
    }

    private sealed class MemberGetter(string name) : GetMemberBinder(name, false)
    {
        public override DynamicMetaObject FallbackGetMember(DynamicMetaObject target, DynamicMetaObject? errorSuggestion) =>
            throw new NotSupportedException();
    }

    private sealed class MemberSetter(string name) : SetMemberBinder(name, false)
    {
        public override DynamicMetaObject FallbackSetMember(DynamicMetaObject target, DynamicMetaObject value, DynamicMetaObject? errorSuggestion) =>
            throw new NotSupportedException();
    }
}
