/*
 * Mock host hooks that return submitted form variables and an Explorer path.
 */
namespace Quicker.ActionRuntime.Abstractions.Operations.Host;

public interface IFormMockOperations
{
    IReadOnlyDictionary<string, object?> GetSubmittedVariables();
}

public interface IExplorerPathMockOperations
{
    string GetExplorerPath();
}
