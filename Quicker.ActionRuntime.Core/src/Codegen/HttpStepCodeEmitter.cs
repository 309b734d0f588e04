/*
 * Generates the compiled-path C# statements for an HTTP step. One statement builds
 * HttpRequestOptions from the step's inputs and stores the result of ctx.Http.Request in a local
 * named __http. Then each output in HttpOutputCatalog that has a variable key gets an assignment
 * copying the matching __http property into that variable.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Compilation;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Abstractions.Operations.Network;

namespace Quicker.ActionRuntime.Core.Codegen;

public sealed class HttpStepCodeEmitter : IStepCodeEmitter
{
    public string StepRunnerKey => "sys:http";

    public IReadOnlyList<string> EmitStatements(ActionStep step)
    {
        var statements = new List<string> { BuildRequestLine(step) };

        // An output whose emitted variable key is null or empty is skipped; the request line is
        // emitted even when every output is skipped.
        foreach (var output in HttpOutputCatalog.All)
        {
            var varKey = StepCodegenHelper.EmitOutputVarKey(step, output.StepOutputKey);
            if (!string.IsNullOrEmpty(varKey))
            {
                statements.Add(StepCodegenHelper.EmitVarSetStatement(varKey, $"__http.{output.ResultProperty}"));
            }
        }

        return statements;
    }

    private static string BuildRequestLine(ActionStep step)
    {
        var url = StepCodegenHelper.EmitInputExpression(step, "url");
        var method = StepCodegenHelper.EmitInputExpression(step, "method");
        var header = StepCodegenHelper.EmitInputExpression(step, "header");
        var body = StepCodegenHelper.EmitInputExpression(step, "body");
        var bodyType = StepCodegenHelper.EmitInputExpression(step, "bodyType");
        var contentType = StepCodegenHelper.EmitInputExpression(step, "contentType");
        var ua = StepCodegenHelper.EmitInputExpression(step, "ua");
        var expire = StepCodegenHelper.EmitInputExpression(step, "expireSeconds");
        // Same default as HttpStepModule: 100 seconds when expireSeconds is not given.
        if (expire == "null") expire = "100";
        var noRedirect = StepCodegenHelper.EmitInputBoolean(step, "noAutoRedirect", false);
        var skipCertVerify = StepCodegenHelper.EmitInputBoolean(step, "skipCertVerify", false);
        var useSse = StepCodegenHelper.EmitInputBoolean(step, "useSSE", false);
        var forceProxy = StepCodegenHelper.EmitInputBoolean(step, "forceProxy", false);
        var showProgress = StepCodegenHelper.EmitInputBoolean(step, "showProgress", false);
        var resultType = StepCodegenHelper.EmitInputExpression(step, "resultType");
        var cookie = StepCodegenHelper.EmitInputExpression(step, "cookie");

        // String inputs go through Convert.ToString with a fallback, so null becomes "", "GET",
        // "", "", "JSON" or "Text"; ContentType and UserAgent stay null, Cookie is passed as its
        // raw expression, and the booleans are literals from EmitInputBoolean.
        return
            $"var __http = ctx.Http.Request(new Quicker.ActionRuntime.Abstractions.Operations.Network.HttpRequestOptions {{ Url = Convert.ToString({url}) ?? \"\", Method = Convert.ToString({method}) ?? \"GET\", Header = Convert.ToString({header}) ?? \"\", Body = Convert.ToString({body}) ?? \"\", BodyType = Convert.ToString({bodyType}) ?? \"JSON\", ContentType = Convert.ToString({contentType}), UserAgent = Convert.ToString({ua}), ExpireSeconds = Convert.ToInt32({expire}), NoAutoRedirect = {noRedirect}, SkipCertVerify = {skipCertVerify}, UseSse = {useSse}, ForceProxy = {forceProxy}, ShowProgress = {showProgress}, ResultType = Convert.ToString({resultType}) ?? \"Text\", Cookie = {cookie} }});";
    }
}
