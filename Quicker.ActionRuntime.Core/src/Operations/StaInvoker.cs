/*
 * Runs a delegate on a single-threaded-apartment thread and passes its result or exception back to
 * the caller. The generic Invoke does all the work, and the void overload wraps its action as a
 * function that returns null.
 */
using System;
using System.Threading;

namespace Quicker.ActionRuntime.Core.Operations;

/// <summary>
/// 在 STA 线程上执行委托。
/// </summary>
internal static class StaInvoker
{
    /// <summary>
    /// 在 STA 线程上执行委托并返回结果。
    /// </summary>
    /// <typeparam name="T">结果类型。</typeparam>
    /// <param name="func">要执行的委托。</param>
    /// <returns>委托返回值。</returns>
    /// <exception cref="ArgumentNullException">func 为空时抛出。</exception>
    /// <remarks>当前线程已是 STA 时直接执行；否则新建 STA 线程执行并等待结束，委托抛出的异常会重新抛出。</remarks>
    public static T Invoke<T>(Func<T> func)
    {
        ArgumentNullException.ThrowIfNull(func);
        // On a thread that is already STA the delegate runs inline on the caller's thread, so no
        // extra thread is created.
        if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
        {
            return func();
        }

        T result = default!;
        Exception? error = null;
        var thread = new Thread(() =>
        {
            try
            {
                result = func();
            }
            catch (Exception ex)
            {
                // The exception is captured instead of being left to escape, because an unhandled
                // exception on the worker thread would end the process instead of reaching the
                // caller.
                error = ex;
            }
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        // Join blocks until the worker finishes, so result and error are fully written before they
        // are read below.
        thread.Join();

        if (error is not null)
        {
            throw error;
        }

        return result;
    }

    /// <summary>
    /// 在 STA 线程上执行动作。
    /// </summary>
    /// <param name="action">要执行的动作。</param>
    /// <exception cref="ArgumentNullException">action 为空时抛出。</exception>
    public static void Invoke(Action action)
    {
        ArgumentNullException.ThrowIfNull(action);
        Invoke<object?>(() =>
        {
            action();
            return null;
        });
    }
}
