/*
 * Stateless adapter that exposes TextReplaceOperations through ITextReplaceOperations, forwarding
 * a single replacement or a batch of replacements unchanged to the static helper.
 */
namespace Quicker.ActionRuntime.Core.Operations.Services;

public sealed class TextReplaceOperationsService :
    Quicker.ActionRuntime.Abstractions.Operations.Core.ITextReplaceOperations
{
    public string ReplaceSingle(
        Quicker.ActionRuntime.Abstractions.Operations.Core.TextReplaceSingleRequest request)
    {
        return TextReplaceOperations.ReplaceSingle(request);
    }

    public string ReplaceBatch(
        Quicker.ActionRuntime.Abstractions.Operations.Core.TextReplaceBatchRequest request)
    {
        return TextReplaceOperations.ReplaceBatch(request);
    }
}
