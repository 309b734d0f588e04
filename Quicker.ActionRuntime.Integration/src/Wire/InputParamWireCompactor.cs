/*
 * Rewrites wire inputParams in place into the compact form: a variable reference becomes
 * "name": ["varKey"] and a plain value becomes "name": "text". Both the model's meta objects
 * ({ "varKey": ... } / { "value": ... }, names ignoring case; varKey wins when both are set) and
 * the legacy "name:var": "varKey" scalar are rewritten. File bindings, compact arrays and other
 * values are kept as they are.
 */
using Newtonsoft.Json.Linq;

namespace Quicker.ActionRuntime.Integration.Wire;

/// <summary>Compacts wire <c>inputParams</c> to <c>{ "name": ["varKey"] }</c> / <c>{ "name": "value" }</c>.</summary>
public static class InputParamWireCompactor
{
    public static void CompactInputParamsObject(JObject? inputParams)
    {
        if (inputParams == null)
        {
            return;
        }

        foreach (JProperty property in inputParams.Properties().ToList())
        {
            (string name, InputParamWireExpander.WireBindKind kind) = InputParamWireExpander.ParseWireParamKey(property.Name);
            JToken? compact = null;
            if (kind == InputParamWireExpander.WireBindKind.Var && property.Value.Type == JTokenType.String)
            {
                compact = new JArray(property.Value.Value<string>());
            }
            else if (kind == InputParamWireExpander.WireBindKind.Value && property.Value is JObject meta)
            {
                string? varKey = meta.Property("varKey", StringComparison.OrdinalIgnoreCase)?.Value.Value<string>();
                JToken? value = meta.Property("value", StringComparison.OrdinalIgnoreCase)?.Value;
                compact = !string.IsNullOrWhiteSpace(varKey) ? new JArray(varKey) : value;
            }

            if (compact != null)
            {
                property.Replace(new JProperty(name, compact));
            }
        }
    }

    public static void CompactStepsRecursive(JArray? steps)
    {
        if (steps == null)
        {
            return;
        }

        foreach (JObject step in steps.OfType<JObject>())
        {
            CompactInputParamsObject(WireJsonTokens.GetInputParams(step));
            CompactStepsRecursive(WireJsonTokens.GetBranchSteps(step, "ifSteps"));
            CompactStepsRecursive(WireJsonTokens.GetBranchSteps(step, "elseSteps"));
        }
    }
}
