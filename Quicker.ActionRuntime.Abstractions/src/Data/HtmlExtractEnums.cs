/*
 * Options for HTML extraction: whether to extract text or a table, the form each match is returned
 * in, and whether one match or all are selected.
 */
namespace Quicker.ActionRuntime.Abstractions.Operations.Data;

public enum HtmlExtractOperation
{
    ExtractText = 0,
    ExtractTable = 1
}

public enum HtmlReturnType
{
    InnerHtml = 0,
    InnerText = 1,
    OuterHtml = 2,
    Attribute = 3,
    Node = 4
}

public enum HtmlSelectTarget
{
    Single = 0,
    All = 1
}
