/*
 * Exposes JsonOperations through IJsonOperations: extracting one value, extracting several into a
 * name-keyed dictionary, and converting a token, with a type check added before conversion.
 */
namespace Quicker.ActionRuntime.Core.Operations.Services;

public sealed class JsonOperationsService :
    Quicker.ActionRuntime.Abstractions.Operations.Core.IJsonOperations
{
    public object Extract(
        Quicker.ActionRuntime.Abstractions.Operations.Core.JsonExtractRequest request)
    {
        return JsonOperations.Extract(request);
    }

    public System.Collections.Generic.Dictionary<string, object> ExtractMany(
        Quicker.ActionRuntime.Abstractions.Operations.Core.JsonExtractManyRequest request)
    {
        return JsonOperations.ExtractMany(request);
    }

    public object ConvertToken(object token)
    {
        // The interface types token as object; anything that is not a Newtonsoft JToken, null
        // included, is rejected with ArgumentException before JsonOperations sees it.
        if (token is not Newtonsoft.Json.Linq.JToken jToken)
        {
            throw new System.ArgumentException("Expected JToken.", nameof(token));
        }

        return JsonOperations.ConvertToken(jToken);
    }
}
