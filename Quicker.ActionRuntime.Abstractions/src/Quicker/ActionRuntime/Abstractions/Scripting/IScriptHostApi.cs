/*
 * Host API given to scripts: reading and importing variables, running steps and sub-programs,
 * delays, logging, HTTP GET, notifications, expression evaluation and template interpolation.
 */
namespace Quicker.ActionRuntime.Abstractions.Scripting;

public interface IScriptHostApi
{
    IHostServices HostServices { get; }
    string Input { get; }
    IReadOnlyDictionary<string, object?> GetScriptVariables();
    void ImportVariables(IReadOnlyDictionary<string, object?> variables);
    void RunStep(string stepKey, IReadOnlyDictionary<string, object?>? parameters = null, IReadOnlyDictionary<string, string>? outputs = null);
    /// <summary>
    /// outputKeys is a params array, so a caller can list output keys inline after the parameters.
    /// </summary>
    object? RunStepForResult(string stepKey, IReadOnlyDictionary<string, object?>? parameters = null, params string[] outputKeys);
    object? RunSp(string subProgramName, IReadOnlyDictionary<string, object?>? inputs = null);
    /// <summary>
    /// Also takes a params array, so a caller can list variable names inline.
    /// </summary>
    IReadOnlyDictionary<string, object?> PickVariables(params string[] keys);
    void Delay(int milliseconds);
    void Log(string message);
    string HttpGet(string url);
    void Notify(string message);
    object? EvalExpression(string expression, bool useVariables = true);
    string Interpolate(string template);
}
