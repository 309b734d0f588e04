/*
 * Builds a fixed catalogue of benchmark scenarios. Each scenario pairs an XAction program, made of
 * declared variables and an ordered list of steps keyed by step-runner strings such as
 * sys:compute, with an Id, a display name, a category, a description and a list of equivalence
 * keys. CreateAll calls every scenario builder, some of them more than once with different sizes,
 * and the size is built into those scenarios' Ids. Builders put their steps together through small
 * factories that fill input-parameter and output-parameter dictionaries. ParamValue supplies a
 * literal and ParamVar refers to a variable by key. Every call builds fresh objects, so no state
 * is shared between scenarios.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Benchmarks;

public static class BenchmarkScenarios
{
    /// <summary>
    /// Returns twelve scenarios in a fixed order. The sized builders run at two scales: repeat at
    /// 50 and 200, linear chain at 10 and 30. Their Ids embed the size, so no two entries share an
    /// Id.
    /// </summary>
    public static IReadOnlyList<BenchmarkScenarioDefinition> CreateAll()
    {
        return
        [
            CreateAssignSingle(),
            CreateTextSplitJoin(),
            CreateFormatCompute(),
            CreateStringReplaceRegex(),
            CreateJsonExtract(),
            CreateRepeatCompute(50),
            CreateRepeatCompute(200),
            CreateEachTransform(20),
            CreateLinearChain(10),
            CreateLinearChain(30),
            CreateControlFlowIf(),
            CreateMixedPipeline(),
        ];
    }

    // ------------------------------------------------------------------
    // Overhead
    // ------------------------------------------------------------------

    private static BenchmarkScenarioDefinition CreateAssignSingle()
    {
        // Smallest program: one declared variable and one step, so a run measures little beyond
        // the cost of dispatching a single step. The assign step writes the literal into result,
        // which is both the output variable and the only equivalence key.
        return new BenchmarkScenarioDefinition
        {
            Id = "assign-single",
            Name = "Single assign",
            Category = "Overhead",
            Description = "Baseline dispatch cost for one sys:assign step.",
            EquivalenceKeys = ["result"],
            Program = new XAction
            {
                Variables = new List<ActionVariable>
                {
                    new() { Key = "result", IsOutput = true },
                },
                Steps = new List<ActionStep>
                {
                    AssignStep("hello-world", "result"),
                },
            },
        };
    }

    // ------------------------------------------------------------------
    // Text utilities
    // ------------------------------------------------------------------

    private static BenchmarkScenarioDefinition CreateTextSplitJoin()
    {
        // The split writes into parts and the join reads parts back through a variable reference,
        // so the order of the steps matters. If the join ran first it would read parts before
        // anything had been stored in it. Only joined is marked as output and compared; parts is
        // an intermediate.
        return new BenchmarkScenarioDefinition
        {
            Id = "text-split-join",
            Name = "Split + join",
            Category = "Text",
            Description = "Split a CSV string and join with a different separator.",
            EquivalenceKeys = ["joined"],
            Program = new XAction
            {
                Variables = new List<ActionVariable>
                {
                    new() { Key = "parts" },
                    new() { Key = "joined", IsOutput = true },
                },
                Steps = new List<ActionStep>
                {
                    SplitStep("alpha,beta,gamma,delta", ",", "parts"),
                    JoinStep("parts", " | ", "joined"),
                },
            },
        };
    }

    /// <summary>
    /// The compute step reads price and qty through {name} placeholders with evalVar on and stores
    /// the product in subtotal. FormatStep then maps subtotal to p0 and qty to p1, matching {0:F2}
    /// and {1}. Worked example: 12.5 * 3 = 37.5, and F2 renders a numeric 37.5 as 37.50, giving
    /// "total=37.50 items=3".
    /// </summary>
    private static BenchmarkScenarioDefinition CreateFormatCompute()
    {
        return new BenchmarkScenarioDefinition
        {
            Id = "format-compute",
            Name = "Compute + format",
            Category = "Numeric",
            Description = "Expression evaluation followed by string formatting.",
            EquivalenceKeys = ["summary"],
            Program = new XAction
            {
                Variables = new List<ActionVariable>
                {
                    new() { Key = "price", DefaultValue = "12.5" },
                    new() { Key = "qty", DefaultValue = "3" },
                    new() { Key = "subtotal" },
                    new() { Key = "summary", IsOutput = true },
                },
                Steps = new List<ActionStep>
                {
                    ComputeStep("{price} * {qty}", evalVar: true, outputVar: "subtotal"),
                    FormatStep("total={0:F2} items={1}", ["subtotal", "qty"], "summary"),
                },
            },
        };
    }

    /// <summary>
    /// Both steps read the same literal text, not each other's output, so captured does not depend
    /// on replaced. The C# string "order=(\\d+)" is the pattern order=(\d+). Its group 1 over
    /// "order=123 status=ok" is 123. Both variables are equivalence keys, but only captured is
    /// marked as output.
    /// </summary>
    private static BenchmarkScenarioDefinition CreateStringReplaceRegex()
    {
        return new BenchmarkScenarioDefinition
        {
            Id = "string-replace-regex",
            Name = "Replace + regex extract",
            Category = "Text",
            Description = "String replacement and regex extraction on log-like text.",
            EquivalenceKeys = ["replaced", "captured"],
            Program = new XAction
            {
                Variables = new List<ActionVariable>
                {
                    new() { Key = "replaced" },
                    new() { Key = "captured", IsOutput = true },
                },
                Steps = new List<ActionStep>
                {
                    ReplaceStep("order=123 status=ok", "status", "state", "replaced"),
                    RegexExtractStep("order=123 status=ok", "order=(\\d+)", "captured"),
                },
            },
        };
    }

    /// <summary>
    /// The extract step is built inline instead of through a factory because it takes paired,
    /// indexed parameters.
    /// </summary>
    private static BenchmarkScenarioDefinition CreateJsonExtract()
    {
        return new BenchmarkScenarioDefinition
        {
            Id = "json-extract",
            Name = "JSON extract",
            Category = "Text",
            Description = "Extract multiple fields from a JSON payload.",
            EquivalenceKeys = ["name", "count"],
            Program = new XAction
            {
                Variables = new List<ActionVariable>
                {
                    new() { Key = "name" },
                    new() { Key = "count", IsOutput = true },
                },
                Steps = new List<ActionStep>
                {
                    new()
                    {
                        // Paths and targets pair by index: p0 ($.user.name) feeds v0, which maps
                        // to name, and p1 ($.count) feeds v1, which maps to count. Over this
                        // payload the paths select alice and 42. Adding a field means adding a
                        // matching pN/vN pair.
                        StepRunnerKey = "sys:jsonExtract",
                        InputParams = new Dictionary<string, ActionStepParam>(StringComparer.OrdinalIgnoreCase)
                        {
                            ["data"] = ParamValue("{\"user\":{\"name\":\"alice\"},\"count\":42}"),
                            ["p0"] = ParamValue("$.user.name"),
                            ["p1"] = ParamValue("$.count"),
                        },
                        OutputParams = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                        {
                            ["v0"] = "name",
                            ["v1"] = "count",
                        },
                    },
                },
            },
        };
    }

    // ------------------------------------------------------------------
    // Flow control
    // ------------------------------------------------------------------

    private static BenchmarkScenarioDefinition CreateRepeatCompute(int count)
    {
        return new BenchmarkScenarioDefinition
        {
            Id = $"repeat-compute-{count}",
            Name = $"Repeat compute x{count}",
            Category = "Flow",
            Description = $"Increment a counter {count} times inside sys:repeat.",
            EquivalenceKeys = ["total"],
            Program = new XAction
            {
                Variables = new List<ActionVariable>
                {
                    new() { Key = "total", DefaultValue = "0", IsOutput = true },
                },
                Steps = new List<ActionStep>
                {
                    new()
                    {
                        // The loop body sits in IfSteps, which serves as the repeat step's child
                        // list here. repeatDelayMs is 0, so no pause is configured between
                        // iterations. total starts at "0" and each pass computes {total}+1 back
                        // into total, so after 50 iterations it should read 50.
                        StepRunnerKey = "sys:repeat",
                        InputParams = new Dictionary<string, ActionStepParam>(StringComparer.OrdinalIgnoreCase)
                        {
                            ["count"] = ParamValue(count.ToString()),
                            ["repeatDelayMs"] = ParamValue("0"),
                        },
                        IfSteps = new List<ActionStep>
                        {
                            ComputeStep("{total}+1", evalVar: true, outputVar: "total"),
                        },
                    },
                },
            },
        };
    }

    /// <summary>
    /// The scenario is sized by itemCount, which sets both the list content and the number of loop
    /// iterations.
    /// </summary>
    private static BenchmarkScenarioDefinition CreateEachTransform(int itemCount)
    {
        // Enumerable.Range(1, itemCount) yields 1 through itemCount. For 20 this produces
        // "item1,item2,...,item20". An itemCount of 0 produces an empty string.
        var csv = string.Join(",", Enumerable.Range(1, itemCount).Select(index => $"item{index}"));

        return new BenchmarkScenarioDefinition
        {
            Id = $"each-transform-{itemCount}",
            Name = $"Each transform x{itemCount}",
            Category = "Flow",
            Description = $"Uppercase each item in a {itemCount}-element list.",
            EquivalenceKeys = ["last"],
            Program = new XAction
            {
                Variables = new List<ActionVariable>
                {
                    new() { Key = "last", IsOutput = true },
                },
                Steps = new List<ActionStep>
                {
                    new()
                    {
                        // The each step receives the raw comma-separated string as a literal, not
                        // a list variable. Its "item" output is mapped to a variable also named
                        // item, which the nested step reads through ParamVar on each pass.
                        StepRunnerKey = "sys:each",
                        InputParams = new Dictionary<string, ActionStepParam>(StringComparer.OrdinalIgnoreCase)
                        {
                            ["input"] = ParamValue(csv),
                        },
                        OutputParams = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                        {
                            ["item"] = "item",
                        },
                        IfSteps = new List<ActionStep>
                        {
                            new()
                            {
                                // Every iteration overwrites last, so only the final item's
                                // uppercased form survives. For 20 items that is ITEM20, and last
                                // is the only value compared.
                                StepRunnerKey = "sys:stringProcess",
                                InputParams = new Dictionary<string, ActionStepParam>(StringComparer.OrdinalIgnoreCase)
                                {
                                    ["data"] = ParamVar("item"),
                                    ["method"] = ParamValue("toUpper"),
                                },
                                OutputParams = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                                {
                                    ["output"] = "last",
                                },
                            },
                        },
                    },
                },
            },
        };
    }

    /// <summary>
    /// Produces a flat run of stepCount compute steps with no flow-control step, so its cost can be
    /// set against the repeat scenarios.
    /// </summary>
    private static BenchmarkScenarioDefinition CreateLinearChain(int stepCount)
    {
        // acc is the single variable. It starts at "0" and is both the output and the equivalence
        // key.
        var variables = new List<ActionVariable>
        {
            new() { Key = "acc", DefaultValue = "0", IsOutput = true },
        };

        var steps = new List<ActionStep>();
        // Appends stepCount separate but identical steps, each reading and rewriting acc. The
        // final value should equal stepCount: 10 steps give 10, 30 give 30. A stepCount of 0
        // leaves the list empty and acc at its default.
        for (var index = 0; index < stepCount; index++)
        {
            steps.Add(ComputeStep("{acc}+1", evalVar: true, outputVar: "acc"));
        }

        return new BenchmarkScenarioDefinition
        {
            Id = $"linear-chain-{stepCount}",
            Name = $"Linear chain x{stepCount}",
            Category = "Pipeline",
            Description = $"{stepCount} chained sys:compute steps incrementing a counter.",
            EquivalenceKeys = ["acc"],
            Program = new XAction
            {
                Variables = variables,
                Steps = steps,
            },
        };
    }

    /// <summary>
    /// Exercises one conditional step that carries both branch lists, with a fixed condition so the
    /// result is predictable.
    /// </summary>
    private static BenchmarkScenarioDefinition CreateControlFlowIf()
    {
        return new BenchmarkScenarioDefinition
        {
            Id = "control-flow-if",
            Name = "If / else branch",
            Category = "Flow",
            Description = "Conditional branch selecting between two assign paths.",
            EquivalenceKeys = ["branch"],
            Program = new XAction
            {
                Variables = new List<ActionVariable>
                {
                    new() { Key = "branch", IsOutput = true },
                },
                Steps = new List<ActionStep>
                {
                    new()
                    {
                        // The condition is the literal "true", so the then-list should run and set
                        // branch to "then-path". The else-list is still attached, so the step
                        // carries both branches.
                        StepRunnerKey = "sys:if",
                        InputParams = new Dictionary<string, ActionStepParam>(StringComparer.OrdinalIgnoreCase)
                        {
                            ["condition"] = ParamValue("true"),
                        },
                        IfSteps = new List<ActionStep> { AssignStep("then-path", "branch") },
                        ElseSteps = new List<ActionStep> { AssignStep("else-path", "branch") },
                    },
                },
            },
        };
    }

    // ------------------------------------------------------------------
    // Mixed
    // ------------------------------------------------------------------

    private static BenchmarkScenarioDefinition CreateMixedPipeline()
    {
        // Data flow: a + b = 10 + 20 = 30 goes into qty, and the format step writes "items=30"
        // into label. The replace step then reads its own literal, not label, and overwrites
        // label, giving "count=30" with a single replacement. summary comes only from the split
        // parts joined with "|": "item10|item20|item30". qty and label never feed summary.
        return new BenchmarkScenarioDefinition
        {
            Id = "mixed-pipeline",
            Name = "Mixed realistic pipeline",
            Category = "Mixed",
            Description = "Split, compute, format, replace, and join in one action.",
            EquivalenceKeys = ["summary"],
            Program = new XAction
            {
                Variables = new List<ActionVariable>
                {
                    new() { Key = "parts" },
                    new() { Key = "a", DefaultValue = "10" },
                    new() { Key = "b", DefaultValue = "20" },
                    new() { Key = "qty" },
                    new() { Key = "label" },
                    new() { Key = "summary", IsOutput = true },
                },
                Steps = new List<ActionStep>
                {
                    SplitStep("item10,item20,item30", ",", "parts"),
                    ComputeStep("{a}+{b}", evalVar: true, outputVar: "qty"),
                    FormatStep("items={0}", ["qty"], "label"),
                    ReplaceStep("items=30", "items", "count", "label"),
                    JoinStep("parts", "|", "summary"),
                },
            },
        };
    }

    // ------------------------------------------------------------------
    // Step factories
    // ------------------------------------------------------------------

    private static ActionStep AssignStep(string value, string outputVar)
    {
        // Maps the literal to "input" and routes the runner's "output" result into outputVar.
        return new ActionStep
        {
            StepRunnerKey = "sys:assign",
            InputParams = new Dictionary<string, ActionStepParam>(StringComparer.OrdinalIgnoreCase)
            {
                ["input"] = ParamValue(value),
            },
            OutputParams = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["output"] = outputVar,
            },
        };
    }

    /// <summary>
    /// Both data and separator are literals. The resulting list is stored in outputVar for a later
    /// step to read by key.
    /// </summary>
    private static ActionStep SplitStep(string data, string separator, string outputVar)
    {
        return new ActionStep
        {
            StepRunnerKey = "sys:splitString",
            InputParams = new Dictionary<string, ActionStepParam>(StringComparer.OrdinalIgnoreCase)
            {
                ["data"] = ParamValue(data),
                ["separator"] = ParamValue(separator),
            },
            OutputParams = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["output"] = outputVar,
            },
        };
    }

    /// <summary>
    /// The list comes from a variable reference, so an earlier step must already have filled
    /// listVar. The separator is a literal.
    /// </summary>
    private static ActionStep JoinStep(string listVar, string separator, string outputVar)
    {
        return new ActionStep
        {
            StepRunnerKey = "sys:joinList",
            InputParams = new Dictionary<string, ActionStepParam>(StringComparer.OrdinalIgnoreCase)
            {
                ["list"] = ParamVar(listVar),
                ["separator"] = ParamValue(separator),
            },
            OutputParams = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["output"] = outputVar,
            },
        };
    }

    /// <summary>
    /// Optional extraInputs lets a caller supply additional input parameters. No builder in this
    /// class passes any.
    /// </summary>
    private static ActionStep ComputeStep(
        string expression,
        bool evalVar,
        string outputVar,
        Dictionary<string, ActionStepParam>? extraInputs = null)
    {
        // A supplied dictionary is used as-is, not copied. The two assignments below write into it
        // and replace any existing "expression" or "evalVar" entries. A caller's dictionary keeps
        // whatever key comparer it was created with.
        var inputs = extraInputs ?? new Dictionary<string, ActionStepParam>(StringComparer.OrdinalIgnoreCase);
        inputs["expression"] = ParamValue(expression);
        // The flag is passed as the text "true" or "false", like every other parameter here.
        inputs["evalVar"] = ParamValue(evalVar ? "true" : "false");

        return new ActionStep
        {
            StepRunnerKey = "sys:compute",
            InputParams = inputs,
            OutputParams = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["output"] = outputVar,
            },
        };
    }

    /// <summary>
    /// Builds a composite-format step whose arguments come from variables.
    /// </summary>
    private static ActionStep FormatStep(string format, string[] argVars, string outputVar)
    {
        var inputs = new Dictionary<string, ActionStepParam>(StringComparer.OrdinalIgnoreCase)
        {
            ["formatString"] = ParamValue(format),
        };

        // Arguments are keyed by position, p0, p1 and so on, matching the {0}, {1} placeholders in
        // the format. An empty argVars array adds only the format string.
        for (var index = 0; index < argVars.Length; index++)
        {
            inputs[$"p{index}"] = ParamVar(argVars[index]);
        }

        return new ActionStep
        {
            StepRunnerKey = "sys:formatString",
            InputParams = inputs,
            OutputParams = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["output"] = outputVar,
            },
        };
    }

    /// <summary>
    /// All four inputs are literals. type is fixed to "single", the mode used by both scenarios
    /// that call this.
    /// </summary>
    private static ActionStep ReplaceStep(string input, string oldValue, string newValue, string outputVar)
    {
        return new ActionStep
        {
            StepRunnerKey = "sys:strReplace",
            InputParams = new Dictionary<string, ActionStepParam>(StringComparer.OrdinalIgnoreCase)
            {
                ["input"] = ParamValue(input),
                ["old"] = ParamValue(oldValue),
                ["new"] = ParamValue(newValue),
                ["type"] = ParamValue("single"),
            },
            OutputParams = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["output"] = outputVar,
            },
        };
    }

    /// <summary>
    /// getGroup is fixed to "1", so the pattern must contain at least one capture group. The
    /// runner's "match1" output is routed to outputVar.
    /// </summary>
    private static ActionStep RegexExtractStep(string data, string pattern, string outputVar)
    {
        return new ActionStep
        {
            StepRunnerKey = "sys:regexExtract",
            InputParams = new Dictionary<string, ActionStepParam>(StringComparer.OrdinalIgnoreCase)
            {
                ["data"] = ParamValue(data),
                ["pattern"] = ParamValue(pattern),
                ["getGroup"] = ParamValue("1"),
            },
            OutputParams = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["match1"] = outputVar,
            },
        };
    }

    /// <summary>
    /// Produces a literal parameter; only Value is set.
    /// </summary>
    private static ActionStepParam ParamValue(string value)
    {
        return new ActionStepParam { Value = value };
    }

    /// <summary>
    /// Produces a variable reference; only VarKey is set, naming the variable to read when the step
    /// runs.
    /// </summary>
    private static ActionStepParam ParamVar(string varKey)
    {
        return new ActionStepParam { VarKey = varKey };
    }
}
