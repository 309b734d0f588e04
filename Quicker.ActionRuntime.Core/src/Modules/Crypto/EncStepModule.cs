/*
 * Hashes the "input" text, either with a plain hash or with an HMAC keyed by the "key" input. The
 * result is written as hex to both output and hex, and as Base64 to base64. The operation input
 * defaults to "hash" and is matched case-insensitively. An unknown operation, or any failure
 * inside EncOperations, returns a failed result with no outputs written.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core.Operations;

namespace Quicker.ActionRuntime.Core.Modules.Crypto;

/// <summary>复刻 quicker_sys:enc。</summary>
public sealed class EncStepModule : RuntimeAttributeStepModule<EncStepModule.Params>
{
    public const string StepKey = "sys:enc";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        try
        {
            var result = p.Operation.ToLowerInvariant() switch
            {
                "hash" or "hash_md5" or "hash_sha1" or "hash_sha256" => EncOperations.Hash(
                    p.Input,
                    StepParamReader.ReadInputString(p.Context, p.Step, "hashType")
                        ?? (p.Operation.Length > 5 ? p.Operation.Substring(5) : "SHA256")),
                "hash_hmac" => EncOperations.Hmac(
                    p.Input,
                    StepParamReader.ReadInputString(p.Context, p.Step, "key") ?? string.Empty,
                    StepParamReader.ReadInputString(p.Context, p.Step, "hmacType") ?? "HMACSHA256"),
                _ => throw new InvalidOperationException("Unsupported enc operation: " + p.Operation)
            };

            p.SetOutput("output", result.Hex);
            p.SetOutput("hex", result.Hex);
            p.SetOutput("base64", result.Base64);
            p.SetOutput("isSuccess", true);
            return StepResult.Success;
        }
        catch (Exception ex)
        {
            return StepResult.Failed(ex.Message);
        }
    }

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, IRuntimeContext context) : base(step, context) { }

        public string Operation => StepParamReader.ReadInputString(Context, Step, "operation") ?? "hash";

        public string Input => StepParamReader.ReadInputString(Context, Step, "input") ?? string.Empty;

        public void SetOutput(string key, object? value) => StepParamReader.WriteOutput(Context, Step, key, value);
    }
}
