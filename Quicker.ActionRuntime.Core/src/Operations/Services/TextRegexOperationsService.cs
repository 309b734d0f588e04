/*
 * Stateless adapter that exposes TextRegexOperations through ITextRegexOperations. Three members
 * take the same TextRegexMatchRequest and return every match value, the groups of the first match,
 * or the groups of all matches keyed in a dictionary.
 */
namespace Quicker.ActionRuntime.Core.Operations.Services;

public sealed class TextRegexOperationsService :
    Quicker.ActionRuntime.Abstractions.Operations.Core.ITextRegexOperations
{
    public System.Collections.Generic.IList<string> MatchValues(
        Quicker.ActionRuntime.Abstractions.Operations.Core.TextRegexMatchRequest request)
    {
        return TextRegexOperations.MatchValues(request);
    }

    public System.Collections.Generic.IList<string> FirstMatchGroups(
        Quicker.ActionRuntime.Abstractions.Operations.Core.TextRegexMatchRequest request)
    {
        return TextRegexOperations.FirstMatchGroups(request);
    }

    public System.Collections.Generic.Dictionary<string, object> AllMatchGroups(
        Quicker.ActionRuntime.Abstractions.Operations.Core.TextRegexMatchRequest request)
    {
        return TextRegexOperations.AllMatchGroups(request);
    }

    /// <summary>
    /// Takes no request and runs no pattern; it only shapes a list of already obtained strings into
    /// a dictionary through TextRegexOperations.
    /// </summary>
    public System.Collections.Generic.Dictionary<string, object> BuildMatchResult(
        System.Collections.Generic.IList<string> values)
    {
        return TextRegexOperations.BuildMatchResult(values);
    }
}
