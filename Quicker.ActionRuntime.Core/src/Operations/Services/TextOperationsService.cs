/*
 * Stateless adapter that exposes TextOperations through ITextOperations, forwarding split, join
 * and format requests unchanged and returning the helper's list or string without further
 * processing.
 */
namespace Quicker.ActionRuntime.Core.Operations.Services;

public sealed class TextOperationsService :
    Quicker.ActionRuntime.Abstractions.Operations.Core.ITextOperations
{
    public System.Collections.Generic.IList<string> Split(
        Quicker.ActionRuntime.Abstractions.Operations.Core.TextSplitRequest request)
    {
        return TextOperations.Split(request);
    }

    public string Join(
        Quicker.ActionRuntime.Abstractions.Operations.Core.TextJoinRequest request)
    {
        return TextOperations.Join(request);
    }

    public string Format(
        Quicker.ActionRuntime.Abstractions.Operations.Core.TextFormatRequest request)
    {
        return TextOperations.Format(request);
    }
}
