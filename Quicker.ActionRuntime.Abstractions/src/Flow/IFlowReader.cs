/*
 * Flow control for actions: delays, loop break and continue, stopping, counted and per-item
 * iteration, and calling a named sub-program with optional inputs, outputs and an output map.
 */
namespace Quicker.ActionRuntime.Abstractions.Operations.Flow;

public interface IFlowReader
{
    void DelayMs(int delayMs);
    void Break();
    void Continue();
    void Stop(StopActionOptions options);
    IEnumerable<long> Repeat(long count, long start = 0, int delayMs = 0);
    IEnumerable<object?> Each(string[] items);
    IEnumerable<object?> Each(object? input);
    void CallSub(string name, Dictionary<string, object>? inputs = null, IReadOnlyList<string>? outs = null, Dictionary<string, string>? outputMap = null);
}
