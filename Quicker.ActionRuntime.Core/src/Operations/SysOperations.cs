/*
 * Produces new GUID strings and random numbers through three levels, checked in order: a
 * runtime-registered ISysOperations, then a test factory set through SetTestFactories, then the
 * built-in generator. The factories are static and shared by every caller, so a test that sets
 * them must clear them afterwards or later calls keep getting its values.
 */
using System;
using Quicker.ActionRuntime.Abstractions.Operations.Core;

namespace Quicker.ActionRuntime.Core.Operations;

/// <summary>
/// 系统能力门面。
/// </summary>
/// <remarks>
/// 对齐 Quicker 0.2.4.11 的 SysOperations 语义：
/// <list type="bullet">
/// <item><description><see cref="NewGuid(string)"/> 返回 GUID 字符串。</description></item>
/// <item><description><see cref="Random(double,double,bool)"/> 返回 long（整数）或 double（小数）。</description></item>
/// </list>
/// 定时器/Sleep 等能力不进入此门面。
/// </remarks>
public static class SysOperations
{
    /// <summary>
    /// Null means no override; NewGuid and Random check these fields on every call.
    /// </summary>
    private static Func<NewGuidRequest, string>? _testGuidFactory;
    private static Func<RandomNumberRequest, object>? _testRandomFactory;

    /// <summary>
    /// 设置测试工厂。
    /// </summary>
    /// <param name="guidFactory">GUID 工厂同步对象。</param>
    /// <param name="randomFactory">随机数工厂同步对象。</param>
    public static void SetTestFactories(
        Func<NewGuidRequest, string>? guidFactory = null,
        Func<RandomNumberRequest, object>? randomFactory = null)
    {
        // Both fields are replaced together, so passing only a GUID factory also removes any
        // random factory set earlier.
        _testGuidFactory = guidFactory;
        _testRandomFactory = randomFactory;
    }

    /// <summary>
    /// 清空测试工厂。
    /// </summary>
    public static void ClearTestFactories()
    {
        _testGuidFactory = null;
        _testRandomFactory = null;
    }

    /// <summary>
    /// 生成一个新的 GUID。
    /// </summary>
    /// <param name="format">.NET <see cref="Guid"/> 格式，默认 "D"。</param>
    /// <returns>GUID 字符串。</returns>
    public static string NewGuid(string format = "D")
    {
        return NewGuid(new NewGuidRequest
        {
            Format = format
        });
    }

    /// <summary>
    /// 生成一个新的 GUID。
    /// </summary>
    /// <param name="request">生成请求。</param>
    /// <returns>GUID 字符串。</returns>
    public static string NewGuid(NewGuidRequest request)
    {
        if (RuntimeServices.TryResolve<ISysOperations>(out var operations))
        {
            return operations.NewGuid(request);
        }

        // The built-in path passes Format to Guid.ToString, which accepts "N", "D", "B", "P" and
        // "X" and throws FormatException for any other non-empty format.
        return _testGuidFactory is not null
            ? _testGuidFactory(request)
            : Guid.NewGuid().ToString(request.Format);
    }

    /// <summary>
    /// 在指定范围内生成随机数。
    /// </summary>
    /// <param name="min">随机数最小值。</param>
    /// <param name="max">随机数最大值。</param>
    /// <param name="isInt">是否返回整数。</param>
    /// <returns>隐藏最终类型后的随机数。</returns>
    /// <remarks>
    /// isInt=true 时：四舍五入后返回 long。
    /// isInt=false 时：返回 double。
    /// </remarks>
    public static object Random(double min = 0, double max = 100, bool isInt = true)
    {
        return Random(new RandomNumberRequest
        {
            Min = min,
            Max = max,
            IsInt = isInt
        });
    }

    /// <summary>
    /// 在指定范围内生成随机数。
    /// </summary>
    /// <param name="request">随机数请求。</param>
    /// <returns>隐藏最终类型后的随机数。</returns>
    public static object Random(RandomNumberRequest request)
    {
        if (RuntimeServices.TryResolve<ISysOperations>(out var operations))
        {
            return operations.Random(request);
        }

        if (_testRandomFactory is not null)
        {
            return _testRandomFactory(request);
        }

        var min = request.Min;
        var max = request.Max;

        // Swapping instead of rejecting means that min 10 and max 5 behave as the range 5 to 10.
        if (max < min)
        {
            // 对齐 Quicker：如果最小值和最大值不符合逻辑，自动互换。
            (min, max) = (max, min);
        }

        // NextDouble returns a value in [0, 1), so the result lies in [min, max); when min equals
        // max it is always min.
        var result = min + System.Random.Shared.NextDouble() * (max - min);
        // Math.Round uses banker's rounding by default, so 2.5 becomes 2 and 3.5 becomes 4. The
        // upper bound itself can be returned after rounding: 99.7 becomes 100.
        return request.IsInt ? (long)Math.Round(result) : (object)result;
    }
}
