/*
 * Console start of the runtime: run a package, analyse its step support, or verify the compiler.
 * Exit codes: 0 success, 1 a failed run or verification, 2 a bad argument or an unreadable package.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Operations.Info;
using Quicker.ActionRuntime.Integration;
using Quicker.ActionRuntime.Integration.Verify;

namespace Quicker.ActionRuntime.Cli;

/// <summary>命令行入口。</summary>
public static partial class Program
{
    private const string Usage =
        "usage: run <package.json> [--mode auto|modules]\n" +
        "       analyze <package.json>\n" +
        "       compile-verify [--tier P0|P1|P2|P3] [--samples default|<manifest.json>] [--tests-project <path>]\n" +
        "       bench --out <dir> [--all]";

    /// <summary>camelCase JSON; dictionary keys (variable names) are kept as they are.</summary>
    private static readonly JsonSerializerSettings JsonSettings = new()
    {
        ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() },
        Converters = { new StringEnumConverter() },
        Formatting = Formatting.Indented,
    };

    public static int Main(string[] args)
    {
        // The first argument selects the command; every handler receives the whole array, so its
        // own arguments begin at index 1.
        switch (args.FirstOrDefault())
        {
            case "run":
                return Run(args);
            case "analyze":
                return Analyze(args);
            case "compile-verify":
                return CompileVerify(args);
            case "bench":
                return Bench(args);
            default:
                return BadArguments();
        }
    }

    private static int Run(string[] args)
    {
        // Options start at index 2 because index 1 is the package path: "run p.json --mode auto"
        // gives {--mode: auto}, while "run p.json --mode" gives null.
        var options = ParseOptions(args, 2, "--mode");
        var mode = options?.GetValueOrDefault("--mode");
        // A missing path, a malformed option list or a mode other than auto or modules is rejected
        // before the package is read.
        if (args.Length < 2 || options == null || mode is not (null or "auto" or "modules"))
        {
            return BadArguments();
        }

        var package = LoadPackage(args[1]);
        if (package == null)
        {
            return 2;
        }

        // Before execution the package gets the console host and a bundle that registers
        // MachineSystemInfoServices as its ISystemInfoServices.
        var runtime = ActionRuntimeBootstrap.CreateScriptingRuntime();
        var host = new ConsoleHostServices();
        package.HostServices = host;
        package.OperationsBundle = new RuntimeOperationsBundle().Register<ISystemInfoServices>(new MachineSystemInfoServices());
        var executor = new ActionRuntimeExecutor(runtime, host);
        // The modules branch casts the runtime to Core.ActionRuntime to reach ExecuteModulesOnly,
        // so it depends on CreateScriptingRuntime returning that type; auto and the default go
        // through the executor.
        var result = mode switch
        {
            "auto" => executor.ExecuteAuto(package),
            "modules" => ((Core.ActionRuntime)runtime).ExecuteModulesOnly(package),
            _ => executor.Execute(package),
        };

        Console.WriteLine("success: " + result.IsSuccess);
        Console.WriteLine("error: " + result.ErrorMessage);
        Console.WriteLine("mode: " + result.ExecutionMode);
        Console.WriteLine("outputs: " + JsonConvert.SerializeObject(result.OutputVars, JsonSettings));
        Console.WriteLine("logs:");
        foreach (var log in result.Logs)
        {
            Console.WriteLine($"  [{log.Level}] {log.Message}");
        }

        return result.IsSuccess ? 0 : 1;
    }

    private static int Analyze(string[] args)
    {
        // Analyze takes exactly the package path; any option or extra argument is rejected.
        if (args.Length != 2)
        {
            return BadArguments();
        }

        var package = LoadPackage(args[1]);
        if (package == null)
        {
            return 2;
        }

        // The executor here gets no host services and only AnalyzeSupport is called; the report is
        // printed as JSON and the exit code is 0 whatever it holds.
        var report = new ActionRuntimeExecutor(ActionRuntimeBootstrap.CreateScriptingRuntime()).AnalyzeSupport(package);
        Console.WriteLine(JsonConvert.SerializeObject(report, JsonSettings));
        return 0;
    }

    private static int CompileVerify(string[] args)
    {
        // Options start at index 1 since compile-verify takes no positional argument; each is
        // optional, and an absent one reaches CompilerVerifyOptions as null.
        var options = ParseOptions(args, 1, "--tier", "--samples", "--tests-project");
        if (options == null)
        {
            return BadArguments();
        }

        CompilerVerifyReport report;
        // Failures that IsUnreadableInput matches become a message on standard error and exit code
        // 2; any other exception is not caught here.
        try
        {
            report = CompilerVerifyRunner.Run(new CompilerVerifyOptions
            {
                Tier = options.GetValueOrDefault("--tier"),
                SamplesPath = options.GetValueOrDefault("--samples"),
                TestsProjectPath = options.GetValueOrDefault("--tests-project"),
            });
        }
        catch (Exception ex) when (IsUnreadableInput(ex))
        {
            Console.Error.WriteLine(ex.Message);
            return 2;
        }

        Console.WriteLine(JsonConvert.SerializeObject(report, JsonSettings));
        return report.Passed ? 0 : 1;
    }

    /// <summary>Reads "--name value" pairs from <paramref name="start"/> on; null for an unknown name or a missing value.</summary>
    private static Dictionary<string, string>? ParseOptions(string[] args, int start, params string[] names)
    {
        // Option names match case-sensitively, both in this dictionary and in the names check, so
        // "--Mode" is unknown.
        var options = new Dictionary<string, string>(StringComparer.Ordinal);
        // Stepping by two reads strict name/value pairs, so a value equal to an option name is
        // still taken as a value: "--tier --samples" sets --tier to "--samples".
        for (var i = start; i < args.Length; i += 2)
        {
            if (!names.Contains(args[i]) || i + 1 >= args.Length)
            {
                return null;
            }

            // A repeated option keeps its last value instead of failing.
            options[args[i]] = args[i + 1];
        }

        return options;
    }

    private static ActionExecutionPackage? LoadPackage(string path)
    {
        try
        {
            // Only exceptions IsUnreadableInput accepts are turned into a printed message and
            // null; others propagate to the command handler.
            return ActionExecutionPackageLoader.LoadFromFile(path);
        }
        catch (Exception ex) when (IsUnreadableInput(ex))
        {
            Console.Error.WriteLine(ex.Message);
            return null;
        }
    }

    /// <summary>The failures of a file or argument that cannot be read, which end a command with exit code 2.</summary>
    private static bool IsUnreadableInput(Exception ex)
        => ex is IOException or UnauthorizedAccessException or InvalidOperationException or JsonException or ArgumentException;

    private static int BadArguments()
    {
        Console.Error.WriteLine(Usage);
        return 2;
    }
}
