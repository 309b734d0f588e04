/*
 * Exercises the integration helpers one at a time: fragment analysis across subprograms, routing
 * of step keys, formatting of wire JSON, collecting declared and wire variables, and writing a
 * compile-verify manifest that the verify runner then reads back. The Step helper builds a step
 * with one input parameter and an optional "output" mapping, which is enough for each helper to
 * see a read and a write.
 */
using Newtonsoft.Json.Linq;
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Integration;
using Quicker.ActionRuntime.Integration.Verify;
using Quicker.ActionRuntime.Integration.Wire;

namespace Quicker.ActionRuntime.Tests.Integration;

public class IntegrationComponentTests
{
    /// <summary>
    /// The input is stored under param, so the same helper can feed subProgram, expression or
    /// condition. With no output, an empty map is used rather than null.
    /// </summary>
    private static ActionStep Step(string key, string? value = null, string? varKey = null, string? output = null, string param = "input") => new()
    {
        StepRunnerKey = key,
        InputParams = new Dictionary<string, ActionStepParam> { [param] = new() { Value = value, VarKey = varKey } },
        OutputParams = output == null ? new Dictionary<string, string>() : new Dictionary<string, string> { ["output"] = output },
    };

    [Fact]
    public void AnalyzeFragment_follows_only_referenced_subprograms_and_marks_dynamic_and_external_ones()
    {
        List<ActionStep> steps =
        [
            Step("sys:subprogram", value: "helper", param: "subProgram"),
            Step("sys:subprogram", varKey: "which", param: "subProgram"),
            Step("sys:subprogram", value: "%%shared", param: "subProgram"),
            Step("sys:subprogram", value: "0f8fad5b-d9cb-469f-a165-70867728950e@3@c2NyaXB0", param: "subProgram"),
        ];
        List<SubProgram> programs =
        [
            new() { Name = "helper", Steps = [Step("sys:fromHelper"), Step("sys:subprogram", value: "inner", param: "subProgram")] },
            new() { Name = "inner", Steps = [Step("sys:fromInner")] },
            new() { Name = "unused", Steps = [Step("sys:fromUnused")] },
        ];

        // Only helper and the inner subprogram it calls are walked, so sys:fromUnused never
        // appears. The remaining references show up only as the dynamic and external placeholder
        // keys, each listed once, and every unsupported detail is marked Unsupported.
        var report = PackageSupportAnalyzer.AnalyzeFragment(steps, programs, new Quicker.ActionRuntime.Core.ActionRuntime());

        Assert.Equal(["sys:subprogram"], report.SupportedStepKeys);
        Assert.Equal(["<fragment:dynamic-subprogram>", "<fragment:external-subprogram>", "sys:fromHelper", "sys:fromInner"], report.UnsupportedStepKeys);
        Assert.All(report.UnsupportedStepDetails, detail => Assert.Equal(StepImplementationTier.Unsupported, detail.ImplementationTier));
    }

    [Fact]
    public void Routing_matches_keys_ignoring_case_and_lists_unhandled_ones_once()
    {
        var routing = new ActionRuntimeRouting(["sys:assign"]);

        Assert.True(routing.IsHandledByActionRuntime("SYS:ASSIGN"));
        // Unhandled keys drop the handled sys:assign and the blank entry, merge "sys:b" and
        // "SYS:B" into one, and come back sorted.
        Assert.Equal(["sys:a", "sys:b"], routing.GetUnhandledKeys(["sys:b", "sys:assign", "sys:a", "SYS:B", " "]));
        Assert.True(ActionRuntimeRouting.CreateDefault().IsHandledByActionRuntime("sys:runScript"));
    }

    [Fact]
    public void WireFormatter_compacts_variable_references_to_arrays_and_values_to_scalars()
    {
        var fromPackage = JObject.Parse(WireActionJsonFormatter.FormatPackageJson("""
            { "program": { "steps": [ { "stepRunnerKey": "sys:joinList",
                "inputParams": { "list": { "varKey": "parts" }, "separator": { "value": " | " } },
                "outputParams": { "output": "joined" } } ] } }
            """));
        var fromWire = JObject.Parse(WireActionJsonFormatter.FormatPackageJson("""
            { "stepRunnerKey": "sys:if", "note": null, "inputParams": { "condition:var": "ok" },
              "elseSteps": [ { "stepRunnerKey": "sys:assign", "inputParams": { "input": { "VarKey": "x", "value": "ignored" }, "text:file": "a.txt" } } ] }
            """));

        // Variable references become one-element arrays and plain values become scalars. A package
        // holding one step comes out as that bare step.
        Assert.True(JToken.DeepEquals(JObject.Parse("""
            { "stepRunnerKey": "sys:joinList", "inputParams": { "list": ["parts"], "separator": " | " }, "outputParams": { "output": "joined" } }
            """), fromPackage), fromPackage.ToString());
        // A ":var" suffix turns a scalar into a variable reference, and ":file" keys are kept as
        // they are. VarKey is matched in any case and wins over value, and the null note is
        // dropped.
        Assert.True(JToken.DeepEquals(JObject.Parse("""
            { "stepRunnerKey": "sys:if", "inputParams": { "condition": ["ok"] },
              "elseSteps": [ { "stepRunnerKey": "sys:assign", "inputParams": { "input": ["x"], "text:file": "a.txt" } } ] }
            """), fromWire), fromWire.ToString());
    }

    [Fact]
    public void VariableCollectors_declare_reads_and_writes_of_typed_and_wire_steps()
    {
        var program = new XAction
        {
            Variables = [new ActionVariable { Key = "res", Type = ActionVarType.String }],
            Steps =
            [
                Step("sys:compute", value: "{total}+1", output: "total", param: "expression"),
                Step("sys:if", value: "$=limit > 2", param: "condition"),
            ],
        };
        program.Steps[1].IfSteps = [Step("sys:assign", varKey: "src", output: "res")];

        ProgramVariableHelper.EnsureVariablesDeclared(program);
        var wire = WireVariableCollector.CollectMinimalProgramVariables(JObject.Parse("""
            { "inputParams": { "list": ["parts"], "x": { "varKey": "a" }, "y": "{b} and more", "z:var": "c", "f:file": "{notAVar}", "e": { "varKey": null, "value": "{e}" } },
              "outputParams": { "output": "joined" },
              "ifSteps": [ { "inputParams": { "v": "{joined}" }, "outputParams": { "output": "d" } } ] }
            """));

        // The declared res keeps its String type and stays non-output even though a step writes
        // it. New keys follow it in alphabetical order, and only total, which a compute writes,
        // gets Int with default 0 and is marked as output.
        Assert.Equal(["res:String::False", "limit:Unspecified::False", "src:Unspecified::False", "total:Int:0:True"],
            program.Variables.Select(v => $"{v.Key}:{v.Type}:{v.DefaultValue}:{v.IsOutput}"));
        // Reads are listed first and outputs after, each group sorted. joined is read inside
        // ifSteps and also written, and it appears only once, as an output. ":file" values are not
        // scanned, and a null varKey falls back to the braces in value.
        Assert.Equal(["a", "b", "c", "e", "parts", "d*", "joined*"], wire.Select(v => v.Key + (v.IsOutput ? "*" : "")));
    }

    [Fact]
    public void ManifestWriter_writes_packages_and_merges_a_manifest_that_compile_verify_reads()
    {
        var dir = Path.Combine(Path.GetTempPath(), $"qkrpc-{Guid.NewGuid():N}");
        var manifest = Path.Combine(dir, CompilerVerifyManifestWriter.QkrpcManifestFileName);
        var actions = Path.Combine(dir, CompilerVerifyManifestWriter.ActionsSubDirectory);
        try
        {
            var id = CompilerVerifyManifestWriter.BuildSampleId(null, "Split & Join!", "6f1c2a9e-1b2c");
            var file = CompilerVerifyManifestWriter.WritePackageFile(actions, id, "6f1c2a9e-1b2c", "Split & Join!", """
                { "steps": [ { "stepRunnerKey": "sys:splitString", "inputParams": { "data": { "value": "a,b" } }, "outputParams": { "output": "parts" } } ] }
                """);
            CompilerVerifyManifestWriter.MergeManifestEntries(manifest, [new CompilerSampleEntry { Id = "old", File = file }]);
            var merged = CompilerVerifyManifestWriter.MergeManifestEntries(manifest, [new CompilerSampleEntry { Id = id, File = file }]);

            // The title is lowercased, the " & " becomes a single hyphen and the trailing "!" is
            // trimmed, giving "split-join". The stored file path is relative to the manifest and
            // uses forward slashes.
            Assert.Equal("split-join", id);
            // The second merge keeps the "old" entry and adds the new one; both point at the same
            // file.
            Assert.Equal(["old:actions/split-join.json", "split-join:actions/split-join.json"], merged.Samples.Select(s => s.Id + ":" + s.File));
            var report = CompilerVerifyRunner.Run(new CompilerVerifyOptions { Tier = "P2", SamplesPath = manifest });
            // The verify run reads the merged manifest from disk and compiles each sample, and any
            // issues are joined into the failure message.
            Assert.True(report.Passed, string.Join("; ", report.CompileSamples.SelectMany(s => s.Issues)));
            Assert.Equal(["old", "split-join"], report.CompileSamples.Select(s => s.Id));
        }
        finally { Directory.Delete(dir, recursive: true); }
    }
}
