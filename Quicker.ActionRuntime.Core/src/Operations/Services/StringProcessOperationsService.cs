/*
 * Forwards a StringProcessRequest unchanged to StringProcessOperations.Process and returns the
 * processed string.
 */
namespace Quicker.ActionRuntime.Core.Operations.Services;

public sealed class StringProcessOperationsService :
    Quicker.ActionRuntime.Abstractions.Operations.Core.IStringProcessOperations
{
    public string Process(
        Quicker.ActionRuntime.Abstractions.Operations.Core.StringProcessRequest request)
    {
        return StringProcessOperations.Process(request);
    }
}
