/*
 * Turns action steps into lines of JS text. The constructor fills a table from step runner key to
 * handler. TryLower looks a step up there, and each handler reads the step's input and output
 * params and writes JS through CompileContext (Emit, Assign, CreateTemp, BeginBlock/EndBlock);
 * container steps pass their child lists back through compileChildren. Inputs go through EmitInput
 * and EmitParam: a variable binding becomes ctx.vars.name, "$=" text becomes fused JS or a
 * ctx.eval call, "$$" text becomes a ctx.interpolate call, and other text becomes a literal. An
 * unknown key or a handler returning false produces an UnsupportedStepInfo.
 */
using Quicker.ActionRuntime.Abstractions.Models;
using System.Globalization;

namespace Quicker.ActionRuntime.ScriptCompiler;

internal sealed class StepLoweringRegistry
{
    /// <summary>
    /// Lookup ignores case, so "sys:msgbox" finds the "sys:MsgBox" handler; Register overwrites, so
    /// a repeated key keeps the last handler.
    /// </summary>
    private readonly Dictionary<string, StepLoweringHandler> _handlers = new(StringComparer.OrdinalIgnoreCase);

    public StepLoweringRegistry()
    {
        Register("sys:comment", LowerComment);
        Register("sys:assign", LowerAssign);
        Register("sys:splitString", LowerSplit);
        Register("sys:joinList", LowerJoin);
        Register("sys:formatString", LowerFormat);
        Register("sys:compute", LowerCompute);
        Register("sys:evalexpression", LowerEval);
        Register("sys:subprogram", LowerSubProgram);
        Register("sys:strReplace", LowerReplace);
        Register("sys:regexExtract", LowerRegexExtract);
        Register("sys:jsonExtract", LowerJsonExtract);
        Register("sys:stringProcess", LowerStringProcess);
        Register("sys:newGuid", LowerNewGuid);
        Register("sys:randomNum", LowerRandom);
        Register("sys:http", LowerHttp);
        Register("sys:if", LowerIf);
        Register("sys:simpleIf", LowerSimpleIf);
        Register("sys:group", LowerGroup);
        Register("sys:repeat", LowerRepeat);
        Register("sys:each", LowerEach);
        Register("sys:delay", LowerDelay);
        Register("sys:notify", LowerNotify);
        Register("sys:MsgBox", LowerMessageBox);
        Register("sys:outputText", LowerOutputText);
        Register("sys:userInput", LowerUserInput);
    }

    /// <summary>
    /// Succeeds only when a handler exists and accepts the step; a handler may already have emitted
    /// lines before returning false, as LowerAssign does.
    /// </summary>
    public bool TryLower(ActionStep step, CompileContext context, CompileChildrenHandler compileChildren, out UnsupportedStepInfo? unsupported)
    {
        if (_handlers.TryGetValue(step.StepRunnerKey, out var handler) && handler(step, context, compileChildren))
        {
            unsupported = null;
            return true;
        }

        unsupported = new UnsupportedStepInfo
        {
            StepIndex = context.StepIndex,
            StepRunnerKey = step.StepRunnerKey,
            Note = step.Note
        };
        return false;
    }

    private void Register(string stepKey, StepLoweringHandler handler)
    {
        _handlers[stepKey] = handler;
    }

    private static bool LowerComment(ActionStep step, CompileContext context, CompileChildrenHandler _)
    {
        // The "note" input wins; the step's own Note is used only when that input is blank, and a
        // step with neither emits nothing but still succeeds.
        var raw = GetRawStringValue(step, "note");
        if (string.IsNullOrWhiteSpace(raw) && !string.IsNullOrWhiteSpace(step.Note))
            raw = step.Note;
        if (string.IsNullOrWhiteSpace(raw))
            return true;

        // CRLF and lone CR are normalised to LF, then each non-blank trimmed line becomes a JS
        // line comment; "a\r\n\r\n b" gives "// a" and "// b".
        foreach (var line in raw.Replace("\r\n", "\n", StringComparison.Ordinal).Replace('\r', '\n').Split('\n'))
        {
            var t = line.Trim();
            if (t.Length == 0)
                continue;
            context.Emit("// " + t);
        }

        return true;
    }

    private static bool LowerAssign(ActionStep step, CompileContext context, CompileChildrenHandler _)
    {
        if (!TryGetOutputVar(step, "output", out var variableName))
        {
            context.Emit($"// assign step {context.StepIndex}: missing output");
            return false;
        }

        // Numeric mode lets a plain "42" be written as the number 42 rather than the string '42'.
        var valueExpression = EmitInput(step, "input", numeric: true);
        string? literalValue = null;
        // A literal form is passed only for plain text (no variable binding, not blank, not "$="
        // or "$$"), so for input "42" both value and literal are "42", while "$=x" passes none.
        if (step.InputParams.TryGetValue("input", out var input) && string.IsNullOrWhiteSpace(input.VarKey) && !string.IsNullOrWhiteSpace(input.Value) && !input.Value.StartsWith("$=", StringComparison.Ordinal) && !input.Value.StartsWith("$$", StringComparison.Ordinal))
            literalValue = valueExpression;
        context.Assign(variableName, valueExpression, literalValue);
        return true;
    }

    private static bool LowerSplit(ActionStep step, CompileContext context, CompileChildrenHandler _)
    {
        if (!TryGetOutputVar(step, "output", out var outputVar))
            return false;

        var data = EmitInput(step, "data");
        // The ',' default applies only when the separator param is absent; a present but empty one
        // yields ''.
        var separator = EmitInput(step, "separator", "','");
        context.Assign(outputVar, $"ctx.text.split({data}, {separator})");
        return true;
    }

    private static bool LowerJoin(ActionStep step, CompileContext context, CompileChildrenHandler _)
    {
        if (!TryGetOutputVar(step, "output", out var outputVar))
            return false;

        var list = EmitInput(step, "list");
        var separator = EmitInput(step, "separator", "''");
        context.Assign(outputVar, $"ctx.text.join({list}, {separator})");
        return true;
    }

    private static bool LowerFormat(ActionStep step, CompileContext context, CompileChildrenHandler _)
    {
        if (!TryGetOutputVar(step, "output", out var outputVar))
            return false;

        var format = EmitInput(step, "formatString", "'{0}'");
        // Reads p0..p4 and drops trailing unset ones while keeping inner gaps: with p0 and p2 set,
        // the arguments are p0, null, p2.
        var args = Enumerable.Range(0, 5)
            .Select(index => EmitInput(step, $"p{index}"))
            .Reverse().SkipWhile(arg => arg == "null").Reverse()
            .ToArray();
        var expression = args.Length == 0
            ? $"ctx.text.format({format})"
            : $"ctx.text.format({format}, {string.Join(", ", args)})";
        context.Assign(outputVar, expression);
        return true;
    }

    private static bool LowerCompute(ActionStep step, CompileContext context, CompileChildrenHandler _)
    {
        if (!TryGetOutputVar(step, "output", out var outputVar))
            return false;

        var raw = GetRawStringValue(step, "expression");
        // When the raw expression can be fused into JS directly, that inline expression replaces
        // the ctx.num.compute call.
        if (ExpressionLowering.TryFuseComputeExpression(raw, out var inlined))
        {
            context.Assign(outputVar, inlined);
            return true;
        }

        var expression = EmitInput(step, "expression");
        context.Assign(outputVar, $"ctx.num.compute({expression})");
        return true;
    }

    private static bool LowerEval(ActionStep step, CompileContext context, CompileChildrenHandler _)
    {
        if (!TryGetOutputVar(step, "output", out var outputVar))
            return false;

        var raw = GetRawStringValue(step, "expression");
        // Uses the same compute fusion as sys:compute; only the fallback call differs.
        if (ExpressionLowering.TryFuseComputeExpression(raw, out var inlined))
        {
            context.Assign(outputVar, inlined);
            return true;
        }

        var expression = EmitInput(step, "expression");
        context.Assign(outputVar, $"ctx.num.eval({expression})");
        return true;
    }

    private static bool LowerSubProgram(ActionStep step, CompileContext context, CompileChildrenHandler _)
    {
        var spRef = EmitInput(step, "subProgram");
        // Inputs keyed "var:name" (prefix matched case-insensitively) become properties named by
        // the sanitised suffix, so "var:a b" set to x gives { a_b: 'x' }.
        var mappedInputs = step.InputParams
            .Where(pair => pair.Key.StartsWith("var:", StringComparison.OrdinalIgnoreCase))
            .Select(pair => ToJsIdentifier(pair.Key["var:".Length..]) + ": " + EmitParam(pair.Value))
            .ToArray();
        var argsJs = mappedInputs.Length == 0 ? "{}" : "{ " + string.Join(", ", mappedInputs) + " }";
        var resultExpr = $"ctx.runSp({spRef}, {argsJs})";
        var mappedOutputs = step.OutputParams
            .Where(pair => pair.Key.StartsWith("var:", StringComparison.OrdinalIgnoreCase))
            .ToArray();
        // With exactly one mapped output, the whole return value is assigned to it, not a property
        // of it.
        if (mappedOutputs.Length == 1)
        {
            context.Assign(mappedOutputs[0].Value, resultExpr);
            return true;
        }

        if (mappedOutputs.Length > 1)
        {
            // With several outputs the call runs once into a temp, and each output reads its own
            // property from it.
            var tempName = context.CreateTemp("sp");
            context.Emitter.Emit($"const {tempName} = {resultExpr};");
            foreach (var pair in mappedOutputs)
            {
                var spVar = pair.Key["var:".Length..];
                context.Assign(pair.Value, tempName + "." + ToJsIdentifier(spVar));
            }

            return true;
        }

        context.Emit("// subprogram " + spRef + " has no mapped outputs");
        return true;
    }

    private static bool LowerReplace(ActionStep step, CompileContext context, CompileChildrenHandler _)
    {
        if (!TryGetOutputVar(step, "output", out var outputVar))
            return false;

        var source = EmitInput(step, "input");
        var oldPattern = EmitInput(step, "old");
        var newValue = EmitInput(step, "new");
        context.Assign(outputVar, $"ctx.text.replace({source}, {oldPattern}, {newValue})");
        return true;
    }

    private static bool LowerNewGuid(ActionStep step, CompileContext context, CompileChildrenHandler _)
    {
        if (!TryGetOutputVar(step, "output", out var outputVar))
            return false;

        var format = EmitInput(step, "format", "'D'");
        context.Assign(outputVar, $"ctx.sys.guid({format})");
        return true;
    }

    private static bool LowerRandom(ActionStep step, CompileContext context, CompileChildrenHandler _)
    {
        if (!TryGetOutputVar(step, "output", out var outputVar))
            return false;

        var min = EmitInput(step, "min", "0", numeric: true);
        var max = EmitInput(step, "max", "100", numeric: true);
        var isInt = EmitInput(step, "isInt", "true");
        context.Assign(outputVar, $"ctx.sys.random({min}, {max}, {isInt})");
        return true;
    }

    private static bool LowerHttp(ActionStep step, CompileContext context, CompileChildrenHandler _)
    {
        // The method defaults to GET when the param is missing or has a null value.
        var method = step.InputParams.TryGetValue("method", out var methodParam)
            ? methodParam?.Value ?? "GET"
            : "GET";
        var url = EmitInput(step, "url");

        if (!method.Equals("GET", StringComparison.OrdinalIgnoreCase))
        {
            // Other methods emit a warning and go through ctx.http.request; the call is written
            // only when a content output is mapped.
            context.Warn($"HTTP {method} at step {context.StepIndex} lowered via ctx.http.request fallback semantics.");
            if (TryGetOutputVar(step, "content", out var contentVar))
            {
                var temp = context.CreateTemp("http");
                // Doubled braces in the interpolated string yield the literal braces of the JS
                // object.
                context.Emitter.Emit($"const {temp} = ctx.http.request({{ url: {url}, method: {ToJsLiteral(method)} }});");
                context.Assign(contentVar, temp + ".content");
            }

            return true;
        }

        // A GET step without a content output is reported as unsupported.
        if (!TryGetOutputVar(step, "content", out var outputVar))
            return false;

        context.Assign(outputVar, $"ctx.http.get({url})");
        return true;
    }

    private static bool LowerRegexExtract(ActionStep step, CompileContext context, CompileChildrenHandler _)
    {
        // Quotes are trimmed so the literal '1' compares as 1; a variable-bound value becomes
        // "ctx.vars.x", matches no mode and falls through to the plain match path.
        var returnType = EmitInput(step, "getGroup", "'0'").Trim('\'');
        var data = EmitInput(step, "data");
        var pattern = EmitInput(step, "pattern");
        var options = BuildRegexOptionsObject(step);

        if (returnType == "1" || returnType == "FirstMatchGroups")
        {
            var temp = context.CreateTemp("regex");
            context.Emitter.Emit($"const {temp} = ctx.text.regexGroups({data}, {pattern}{options});");
            AssignRegexOutputs(step, context, temp);
            return true;
        }

        if (returnType == "2" || returnType == "AllMatchGroups")
        {
            var temp = context.CreateTemp("regex");
            context.Emitter.Emit($"const {temp} = ctx.text.regexAllGroups({data}, {pattern}{options});");
            AssignRegexOutputs(step, context, temp);
            return true;
        }

        // In the default mode the match result is indexed directly: match1..match5 take elements
        // 0..4, with '' when an element is missing.
        var regexValue = context.CreateTemp("regex");
        context.Emitter.Emit($"const {regexValue} = ctx.text.regexMatch({data}, {pattern}{options});");
        if (TryGetOutputVar(step, "matches", out var matchesVar))
            context.Assign(matchesVar, regexValue);
        for (var index = 1; index <= 5; index++)
        {
            if (!TryGetOutputVar(step, $"match{index}", out var matchVar))
                continue;

            context.Assign(matchVar, $"{regexValue}[{index - 1}] ?? ''");
        }

        return true;
    }

    private static bool LowerJsonExtract(ActionStep step, CompileContext context, CompileChildrenHandler _)
    {
        var data = EmitInput(step, "data");
        var pathSlots = new List<(string PathExpr, string OutputKey)>();
        // Slot n pairs path param pN with output key vN; a slot counts only when the output key
        // exists and the path param is present.
        for (var index = 0; index < 5; index++)
        {
            var pathKey = $"p{index}";
            var varKey = $"v{index}";
            if (!step.OutputParams.ContainsKey(varKey))
                continue;

            var pathExpr = EmitInput(step, pathKey);
            if (pathExpr == "null")
                continue;

            pathSlots.Add((pathExpr, varKey));
        }

        // No usable slot means the step is unsupported.
        if (pathSlots.Count == 0)
            return false;

        if (pathSlots.Count == 1)
        {
            if (!TryGetOutputVar(step, pathSlots[0].OutputKey, out var singleVar))
                return false;

            context.Assign(singleVar, $"ctx.text.jsonExtract({data}, {pathSlots[0].PathExpr})");
            return true;
        }

        // Several paths share one jsonExtractMany call, and each output reads the temp indexed by
        // the same path expression that was passed in, e.g. temp['a.b'].
        var pathList = string.Join(", ", pathSlots.Select(item => item.PathExpr));
        var tempName = context.CreateTemp("json");
        context.Emitter.Emit($"const {tempName} = ctx.text.jsonExtractMany({data}, {pathList});");
        foreach (var slot in pathSlots)
        {
            // Output keys can exist with blank names; those slots still take part in the call but
            // assign nothing.
            if (!TryGetOutputVar(step, slot.OutputKey, out var variableName))
                continue;

            context.Assign(variableName, tempName + "[" + slot.PathExpr + "]");
        }

        return true;
    }

    private static bool LowerStringProcess(ActionStep step, CompileContext context, CompileChildrenHandler _)
    {
        if (!TryGetOutputVar(step, "output", out var outputVar))
            return false;

        var data = EmitInput(step, "data");
        var method = EmitInput(step, "method");
        context.Assign(outputVar, $"ctx.text.process({data}, {method})");
        return true;
    }

    private static bool LowerIf(ActionStep step, CompileContext context, CompileChildrenHandler compileChildren)
    {
        // A shape that reduces to a conditional assignment is written as a ternary; otherwise a
        // full if block is written. The condition defaults to false, and a null IfSteps compiles
        // as an empty list.
        if (FlowControlLowering.TryLowerIfAsTernaryAssign(step, context))
            return true;

        var conditionValue = EmitBooleanInput(step, "condition", "false");
        context.BeginBlock("if (" + conditionValue + ")");
        compileChildren(step.IfSteps ?? []);
        context.EndBlock();

        // The else block is written only when there are else steps.
        if (step.ElseSteps is { Count: > 0 })
        {
            context.BeginBlock("else");
            compileChildren(step.ElseSteps);
            context.EndBlock();
        }

        return true;
    }

    private static bool LowerSimpleIf(ActionStep step, CompileContext context, CompileChildrenHandler compileChildren)
    {
        // A guard-style assignment is tried first; this step type has no else branch.
        if (FlowControlLowering.TryLowerSimpleIfAsGuardAssign(step, context))
            return true;

        var conditionValue = EmitBooleanInput(step, "condition", "false");
        context.BeginBlock("if (" + conditionValue + ")");
        compileChildren(step.IfSteps ?? []);
        context.EndBlock();
        return true;
    }

    private static bool LowerGroup(ActionStep step, CompileContext context, CompileChildrenHandler compileChildren)
    {
        // The children are compiled inline with no block of their own.
        compileChildren(step.IfSteps ?? []);
        return true;
    }

    private static bool LowerRepeat(ActionStep step, CompileContext context, CompileChildrenHandler compileChildren)
    {
        // These are emitted before the native attempt because TryLowerRepeatAsNative consumes the
        // count and delay text.
        var count = EmitInput(step, "count", "1", numeric: true);
        var startIndex = EmitInput(step, "startIndex", "0", numeric: true);
        var loopDelay = EmitInput(step, "repeatDelayMs", "0", numeric: true);

        if (FlowControlLowering.TryLowerRepeatAsNative(step, context, count, loopDelay))
            return true;

        var counterName = context.CreateTemp("i");

        // Only the literal -1 selects the endless loop, since the check is on emitted text; a
        // count held in a variable always goes to the for loop.
        if (count == "-1")
        {
            context.Emitter.Emit("let " + counterName + " = 0;");
            context.BeginBlock("while (true)");
        }
        else
        {
            context.BeginBlock($"for (let {counterName} = 0; {counterName} < {count}; {counterName}++)");
        }

        // The stop condition is tested at the top of each pass, before the count output is set and
        // before the body runs.
        if (step.InputParams.ContainsKey("stopCondition"))
        {
            var stopCondition = EmitStopCondition(step);
            context.Emit("if (" + stopCondition + ") { break; }");
        }

        // The count output is the zero-based counter shifted by startIndex, so startIndex 1 gives
        // 1, 2, 3.
        if (TryGetOutputVar(step, "count", out var countVar))
            context.Assign(countVar, counterName + " + (" + startIndex + ")");

        compileChildren(step.IfSteps ?? []);

        // The delay is skipped only for a literal 0 or a missing param; a variable-bound delay is
        // always emitted.
        if (loopDelay != "0" && loopDelay != "null")
            context.Emit("ctx.delay(" + loopDelay + ");");

        // The while form has no increment clause, so the counter is advanced by hand after the
        // body.
        if (count == "-1")
            context.Emitter.Emit(counterName + "++;");

        context.EndBlock();
        return true;
    }

    private static bool LowerDelay(ActionStep step, CompileContext context, CompileChildrenHandler _)
    {
        // A missing delay param defaults to 100.
        var delayValue = EmitInput(step, "delayMs", "100", numeric: true);
        context.Emit("ctx.delay(" + delayValue + ");");
        return true;
    }

    private static bool LowerNotify(ActionStep step, CompileContext context, CompileChildrenHandler _)
    {
        // "msg" is read first and "message" only as a fallback; with neither, the call receives
        // null.
        var message = EmitInput(step, "msg");
        if (message == "null")
            message = EmitInput(step, "message");
        context.Emit("ctx.notify(" + message + ");");
        return true;
    }

    private static bool LowerMessageBox(ActionStep step, CompileContext context, CompileChildrenHandler _)
    {
        var message = EmitInput(step, "message");
        var optionsArg = BuildUiOptionsObject(step, "title", "buttons", "icon", "operation");
        // The dialog result goes into one temp so both outputs read from the same call.
        var resultTemp = context.CreateTemp("msg");
        context.Emitter.Emit($"const {resultTemp} = ctx.ui.messageBox({message}{optionsArg});");
        if (TryGetOutputVar(step, "result", out var resultVar))
            context.Assign(resultVar, resultTemp + ".result");
        if (TryGetOutputVar(step, "okOrYes", out var okVar))
            context.Assign(okVar, resultTemp + ".okOrYes");
        return true;
    }

    private static bool LowerOutputText(ActionStep step, CompileContext context, CompileChildrenHandler _)
    {
        var content = EmitInput(step, "content");
        var optionsArg = BuildUiOptionsObject(step, "method", "appendReturn", "hideInHistory");
        context.Emit("ctx.ui.paste(" + content + optionsArg + ");");
        return true;
    }

    private static bool LowerUserInput(ActionStep step, CompileContext context, CompileChildrenHandler _)
    {
        if (!TryGetOutputVar(step, "output", out var outputVar))
            return false;

        var message = EmitInput(step, "message");
        // "message" is read first and "prompt" only as a fallback.
        if (message == "null")
            message = EmitInput(step, "prompt");
        var optionsArg = BuildUiOptionsObject(step, "defaultValue", "title");
        context.Assign(outputVar, "ctx.ui.prompt(" + message + optionsArg + ")");
        return true;
    }

    private static bool LowerEach(ActionStep step, CompileContext context, CompileChildrenHandler compileChildren)
    {
        // Multi-threading is only warned about; the loop is still compiled as a plain sequential
        // loop.
        if (step.InputParams.TryGetValue("useMultiThread", out var useMt))
        {
            if (bool.TryParse(useMt?.Value, out var mt) && mt)
                context.Warn($"each multi-thread at step {context.StepIndex} is not supported in compiled script.");
        }

        // The source is emitted before the native attempt, which receives it as text.
        var source = EmitInput(step, "input");
        if (FlowControlLowering.TryLowerEachAsNativeFromInput(step, context, source))
            return true;

        var itemName = context.CreateTemp("item");

        // ctx.coerceItems wraps the source before iteration, and the item output is reassigned on
        // each pass.
        context.BeginBlock($"for (const {itemName} of ctx.coerceItems({source}))");
        if (TryGetOutputVar(step, "item", out var itemVar))
            context.Assign(itemVar, itemName);
        compileChildren(step.IfSteps ?? []);
        context.EndBlock();
        return true;
    }

    /// <summary>
    /// The group modes return an object, so outputs read its matches and match1..match5 properties
    /// rather than array elements.
    /// </summary>
    private static void AssignRegexOutputs(ActionStep step, CompileContext context, string tempVar)
    {
        if (TryGetOutputVar(step, "matches", out var matchesVar))
            context.Assign(matchesVar, tempVar + ".matches");
        for (var index = 1; index <= 5; index++)
        {
            if (!TryGetOutputVar(step, $"match{index}", out var matchVar))
                continue;

            context.Assign(matchVar, $"{tempVar}.match{index}");
        }
    }

    /// <summary>
    /// Builds a trailing options argument that starts with ", " so it appends straight after the
    /// first argument; title 'Hi' plus buttons bound to b gives ", { title: 'Hi', buttons:
    /// ctx.vars.b }". With nothing set it is empty, and the call keeps a single argument.
    /// </summary>
    private static string BuildUiOptionsObject(ActionStep step, params string[] keys)
    {
        var props = new List<string>();
        foreach (var key in keys)
        {
            if (!step.InputParams.TryGetValue(key, out var param) || param is null)
                continue;

            if (param.VarKey is not null)
            {
                props.Add(ToJsIdentifier(key) + ": ctx.vars." + ToJsIdentifier(param.VarKey));
                continue;
            }

            // Literals that come out as "null" are left out of the object.
            var literal = EmitParam(param);
            if (literal != "null")
                props.Add(ToJsIdentifier(key) + ": " + literal);
        }

        return props.Count == 0 ? string.Empty : ", { " + string.Join(", ", props) + " }";
    }

    /// <summary>
    /// Only flags that read as true are listed, so the call gets no options object when none is
    /// set.
    /// </summary>
    private static string BuildRegexOptionsObject(ActionStep step)
    {
        var props = new List<string>();
        if (ReadBoolInput(step, "ignoreCase"))
            props.Add("ignoreCase: true");
        if (ReadBoolInput(step, "singleLine"))
            props.Add("singleLine: true");
        if (ReadBoolInput(step, "multiLine"))
            props.Add("multiLine: true");
        if (ReadBoolInput(step, "rightToLeft"))
            props.Add("rightToLeft: true");

        return props.Count == 0 ? string.Empty : ", { " + string.Join(", ", props) + " }";
    }

    /// <summary>
    /// Only literal text that parses as true counts; variable bindings and "$=" text read as false.
    /// </summary>
    private static bool ReadBoolInput(ActionStep step, string key)
    {
        if (!step.InputParams.TryGetValue(key, out var param) || param?.Value is null)
            return false;

        return bool.TryParse(param.Value, out var parsed) && parsed;
    }

    /// <summary>
    /// A blank output name is treated as if the output were absent.
    /// </summary>
    private static bool TryGetOutputVar(ActionStep step, string outputKey, out string variableName)
    {
        if (step.OutputParams.TryGetValue(outputKey, out var name) && !string.IsNullOrWhiteSpace(name))
        {
            variableName = name;
            return true;
        }

        variableName = string.Empty;
        return false;
    }

    /// <summary>
    /// Returns the literal text and ignores any variable binding; returns null when the key is
    /// missing.
    /// </summary>
    private static string? GetRawStringValue(ActionStep step, string key)
    {
        if (!step.InputParams.TryGetValue(key, out var param))
            return null;

        return param.Value;
    }

    private static string EmitStopCondition(ActionStep step)
    {
        return EmitBooleanInput(step, "stopCondition", "false");
    }

    private static bool IsStringLiteralExpression(string jsExpression)
    {
        return jsExpression.Length >= 2
               && jsExpression[0] == '\''
               && jsExpression[^1] == '\'';
    }

    /// <summary>
    /// These internal wrappers give other lowering helpers the same input emission that the
    /// handlers use.
    /// </summary>
    internal static string EmitInputStatic(ActionStep step, string key, string? defaultLiteral = null, bool numeric = false)
    {
        return EmitInput(step, key, defaultLiteral, numeric);
    }

    internal static string EmitBooleanInputStatic(ActionStep step, string key, string defaultLiteral = "false")
    {
        return EmitBooleanInput(step, key, defaultLiteral);
    }

    /// <summary>
    /// Literal text is checked before the variable binding, the reverse of EmitParam.
    /// </summary>
    private static string EmitBooleanInput(ActionStep step, string key, string defaultLiteral = "false")
    {
        var raw = GetRawStringValue(step, key);
        if (!string.IsNullOrWhiteSpace(raw))
        {
            // Plain "True" or "false" becomes a JS boolean, e.g. "True" gives true.
            if (!raw.StartsWith("$=", StringComparison.Ordinal)
                && !raw.StartsWith("$$", StringComparison.Ordinal)
                && bool.TryParse(raw.Trim(), out var literalBool))
            {
                return ToJsLiteral(raw.Trim());
            }

            // Any other non-blank text is treated as an expression even without a "$=" prefix.
            return EmitDollarEqualsExpression(raw, booleanContext: true);
        }

        if (step.InputParams.TryGetValue(key, out var param) && !string.IsNullOrWhiteSpace(param.VarKey))
            return EmitParam(param);

        return defaultLiteral;
    }

    /// <summary>
    /// A missing param gives the default, or the text "null"; handlers compare against "null" to
    /// detect absent inputs.
    /// </summary>
    private static string EmitInput(ActionStep step, string key, string? defaultLiteral = null, bool numeric = false)
    {
        if (!step.InputParams.TryGetValue(key, out var param) || param is null)
            return defaultLiteral ?? "null";

        return EmitParam(param, numeric);
    }

    internal static string EmitParamStatic(ActionStepParam param)
    {
        return EmitParam(param);
    }

    /// <summary>
    /// Precedence is variable binding, then "$=" expression, then "$$" template, then literal.
    /// </summary>
    private static string EmitParam(ActionStepParam param, bool numeric = false)
    {
        if (!string.IsNullOrWhiteSpace(param.VarKey))
            return "ctx.vars." + ToJsIdentifier(param.VarKey);

        var raw = param.Value ?? string.Empty;
        if (raw.StartsWith("$=", StringComparison.Ordinal))
            return EmitDollarEqualsExpression(raw);

        // The whole raw text, "$$" prefix included, is passed to ctx.interpolate.
        if (raw.StartsWith("$$", StringComparison.Ordinal))
            return "ctx.interpolate(" + ToJsLiteral(raw) + ")";

        return ToJsLiteral(raw, numeric);
    }

    private static string EmitDollarEqualsExpression(string raw, bool booleanContext = false)
    {
        // A bare reference is resolved directly after stripping "$=" and trimming, so "$= count"
        // can become ctx.vars.count.
        if (ExpressionLowering.IsSimpleVariableReference(raw))
            return "ctx.vars." + ToJsIdentifier(raw["$=".Length..].Trim());

        // Compute fusion is tried only for values and boolean fusion only for conditions.
        if (!booleanContext && ExpressionLowering.TryFuseComputeExpression(raw, out var fusedExpr))
            return fusedExpr;

        if (booleanContext && ExpressionLowering.TryFuseBooleanCondition(raw, out var fusedCond))
            return fusedCond;

        // The fallback passes the whole raw text, "$=" included, to ctx.eval; in conditions !!
        // coerces the result to a boolean.
        return booleanContext
            ? "!!ctx.eval(" + ToJsLiteral(raw) + ")"
            : "ctx.eval(" + ToJsLiteral(raw) + ")";
    }

    /// <summary>
    /// A JS literal for a step's literal text, kept as text as the interpreter reads it. Where <paramref name="numeric"/>
    /// is set (a count, delay or bound, or an assigned value that later steps may read as a number), a canonical
    /// number that a JS number holds exactly is written as a number.
    /// </summary>
    internal static string ToJsLiteral(string? value, bool numeric = false)
    {
        if (value is null)
            return "null";

        // Booleans are checked first, whatever the numeric flag, so "True" becomes true.
        if (bool.TryParse(value, out var b))
            return b ? "true" : "false";

        // Commas are rejected and the text must round-trip, so "007" and "+5" stay strings. The
        // bound is 2^53−1, the largest integer a JS number holds exactly: "42" gives 42.
        if (numeric
            && !value.Contains(',')
            && long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l)
            && l.ToString(CultureInfo.InvariantCulture) == value
            && l is >= -9007199254740991 and <= 9007199254740991)
            return l.ToString(CultureInfo.InvariantCulture);

        // Non-integers must also round-trip: "1.5" gives 1.5 but "1.50" stays '1.50'.
        // "9007199254740992" fails the integer bound, parses here as a double, and prints as
        // "9.007199254740992E+15", so it stays a string.
        if (numeric
            && !value.Contains(',')
            && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)
            && d.ToString(CultureInfo.InvariantCulture) == value)
            return d.ToString(CultureInfo.InvariantCulture);

        return "'" + EscapeJsSingleQuotedString(value) + "'";
    }

    private static string EscapeJsSingleQuotedString(string value)
    {
        // Backslashes are doubled first so the backslashes added by later replacements are not
        // doubled again; a'b\c becomes a\'b\\c.
        return value
            .Replace("\\", "\\\\", StringComparison.Ordinal)
            .Replace("\r", "\\r", StringComparison.Ordinal)
            .Replace("\n", "\\n", StringComparison.Ordinal)
            .Replace("\t", "\\t", StringComparison.Ordinal)
            .Replace("'", "\\'", StringComparison.Ordinal);
    }

    internal static string ToJsIdentifier(string name)
    {
        // Each character other than a letter, digit or underscore becomes an underscore, so
        // "my-var" gives my_var.
        var clean = new string(name.Select(ch => char.IsLetterOrDigit(ch) || ch == '_' ? ch : '_').ToArray());
        // A name with nothing usable left gets "var_" plus six hex characters of a new GUID, so
        // the result differs on every call.
        return string.IsNullOrWhiteSpace(clean) ? "var_" + Guid.NewGuid().ToString("N")[..6] : clean;
    }
}
