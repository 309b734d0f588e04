/*
 * Single entry point that runs an HTML extraction request and returns its result.
 */
namespace Quicker.ActionRuntime.Abstractions.Operations.Data;

public interface IHtmlExtractOperations
{
    HtmlExtractResult Execute(HtmlExtractRequest request);
}
