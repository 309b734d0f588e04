/*
 * Pauses the current action, either through a registered control service or by sleeping in short
 * slices.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Operations.Core;

namespace Quicker.ActionRuntime.Core.Operations;

public static class RuntimeOperations
{
    public static void Delay(int milliseconds, Func<bool>? shouldStop = null)
        => Delay(new RuntimeDelayRequest { Milliseconds = milliseconds, ShouldStop = shouldStop });

    /// <summary>阻塞当前线程直到到时或 ShouldStop 返回 true；已注入 IRuntimeControlOperations 时交由其处理。</summary>
    public static void Delay(RuntimeDelayRequest request)
    {
        if (RuntimeServices.TryResolve<IRuntimeControlOperations>(out var service))
        {
            service.Delay(request);
            return;
        }
        // Zero or negative durations return at once, but only when no service is registered.
        if (request.Milliseconds <= 0)
            return;
        var end = Environment.TickCount64 + request.Milliseconds;
        while (Environment.TickCount64 < end)
        {
            // Checked before each slice of at most 20 ms, so a 50 ms delay sleeps three times and
            // ends about 10 ms late.
            if (request.ShouldStop?.Invoke() == true)
                return;
            Thread.Sleep(Math.Min(20, request.Milliseconds));
        }
    }
}
