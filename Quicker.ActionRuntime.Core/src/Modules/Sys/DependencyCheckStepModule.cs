/*
 * Checks a package dependency by sending the package name and the minimum version from the step
 * inputs to DependencyCheckOperations, then completes the step with the result and a fixed failure
 * message.
 */
using Quicker.ActionRuntime.Abstractions.Operations.Core;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core.Operations;

namespace Quicker.ActionRuntime.Core.Modules.Sys;

public sealed class DependencyCheckStepModule : RuntimeOperationStepModule<DependencyCheckStepModule.Params>
{
    public const string StepKey = "sys:dependencycheck";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        // The input names differ from the request fields: packageName feeds PackageId and
        // packageVersion feeds MinVersion. Each Include flag is true only when its output
        // (isInstalled, version, packagePath) is declared.
        var result = DependencyCheckOperations.Execute(new DependencyCheckRequest
        {
            PackageId = StepParamReader.ReadInputString(p.Context, p.Step, "packageName"),
            MinVersion = StepParamReader.ReadInputString(p.Context, p.Step, "packageVersion"),
            IncludeIsInstalled = p.Step.OutputParams.ContainsKey("isInstalled"),
            IncludeVersion = p.Step.OutputParams.ContainsKey("version"),
            IncludePackagePath = p.Step.OutputParams.ContainsKey("packagePath")
        });
        return Complete(p, result, "依赖检查失败。");
    }

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, IRuntimeContext context) : base(step, context) { }
    }
}
