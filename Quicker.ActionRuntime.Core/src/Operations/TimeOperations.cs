/*
 * Gets, formats, parses, shifts and compares date-time values. Each convenience overload only
 * packs its arguments into a request object and calls the request overload, which does the work.
 * Like the other facades whose Services adapter forwards without ExecuteWithoutResolve, it does
 * not ask RuntimeServices first: TimeOperationsService calls straight back into these members.
 */
using System;
using System.Globalization;
using Quicker.ActionRuntime.Abstractions.Operations.Core;

namespace Quicker.ActionRuntime.Core.Operations;

/// <summary>
/// 时间能力门面：当前时间、格式化、解析、加减与时间差。
/// </summary>
public static class TimeOperations
{
    /// <summary>
    /// 获取当前时间。
    /// </summary>
    /// <param name="useUtc">是否返回 UTC 时间。</param>
    /// <returns>当前时间。</returns>
    public static DateTime Now(bool useUtc = false)
    {
        return Now(new TimeNowRequest { UseUtc = useUtc });
    }

    /// <summary>
    /// 获取当前时间。
    /// </summary>
    /// <param name="request">当前时间请求。</param>
    /// <returns>当前时间。</returns>
    public static DateTime Now(TimeNowRequest request)
    {
        return request.UseUtc ? DateTime.UtcNow : DateTime.Now;
    }

    /// <summary>
    /// 按 .NET 格式字符串格式化时间。
    /// </summary>
    /// <param name="value">要格式化的时间。</param>
    /// <param name="format">格式字符串，为空时使用 "O"。</param>
    /// <returns>格式化后的文本。</returns>
    public static string Format(DateTime value, string? format)
    {
        return Format(new TimeFormatRequest { Value = value, Format = format });
    }

    /// <summary>
    /// 按 .NET 格式字符串格式化时间。
    /// </summary>
    /// <param name="request">格式化请求。</param>
    /// <returns>格式化后的文本。</returns>
    public static string Format(TimeFormatRequest request)
    {
        // Formatting uses the current culture, as TextOperations.Format does.
        var format = string.IsNullOrEmpty(request.Format) ? "O" : request.Format;
        return request.Value.ToString(format, CultureInfo.CurrentCulture);
    }

    /// <summary>
    /// 将文本解析为时间。
    /// </summary>
    /// <param name="text">时间文本。</param>
    /// <param name="options">解析选项。</param>
    /// <returns>解析出的时间。</returns>
    public static DateTime Parse(string text, TimeParseOptions? options = null)
    {
        return Parse(new TimeParseRequest { Text = text, Options = options });
    }

    /// <summary>
    /// 将文本解析为时间；指定 InputFormat 时按该格式精确解析。
    /// </summary>
    /// <param name="request">解析请求。</param>
    /// <returns>解析出的时间。</returns>
    /// <exception cref="FormatException">文本不是有效时间时抛出。</exception>
    public static DateTime Parse(TimeParseRequest request)
    {
        var options = request.Options ?? new TimeParseOptions();
        // UseUtc reads text without an offset as UTC and returns a UTC value.
        var styles = options.UseUtc
            ? DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal
            : DateTimeStyles.None;
        var text = request.Text ?? string.Empty;
        return string.IsNullOrWhiteSpace(options.InputFormat)
            ? DateTime.Parse(text, CultureInfo.CurrentCulture, styles)
            : DateTime.ParseExact(text, options.InputFormat, CultureInfo.CurrentCulture, styles);
    }

    /// <summary>
    /// 在时间上依次加上年、月、日、时、分、秒偏移。
    /// </summary>
    /// <param name="time">被偏移的时间。</param>
    /// <param name="options">偏移选项。</param>
    /// <returns>偏移后的时间。</returns>
    public static DateTime Add(DateTime time, TimeAddOptions? options)
    {
        return Add(new TimeAddRequest { Time = time, Options = options });
    }

    /// <summary>
    /// 在时间上依次加上年、月、日、时、分、秒偏移。
    /// </summary>
    /// <param name="request">偏移请求。</param>
    /// <returns>偏移后的时间。</returns>
    public static DateTime Add(TimeAddRequest request)
    {
        var o = request.Options ?? new TimeAddOptions();
        return request.Time
            .AddYears(o.AddYears)
            .AddMonths(o.AddMonths)
            .AddDays(o.AddDays)
            .AddHours(o.AddHours)
            .AddMinutes(o.AddMinutes)
            .AddSeconds(o.AddSeconds);
    }

    /// <summary>
    /// 计算 end - start 的秒数。
    /// </summary>
    public static double DiffSeconds(DateTime start, DateTime end)
    {
        return DiffSeconds(new TimeDiffRequest { Start = start, End = end });
    }

    /// <summary>
    /// 计算 end - start 的秒数。
    /// </summary>
    /// <param name="request">时间差请求。</param>
    /// <returns>秒数，end 早于 start 时为负。</returns>
    public static double DiffSeconds(TimeDiffRequest request)
    {
        return (request.End - request.Start).TotalSeconds;
    }

    /// <summary>
    /// 以文本形式返回 end - start。
    /// </summary>
    public static string DiffFormatted(DateTime start, DateTime end)
    {
        return DiffFormatted(new TimeDiffRequest { Start = start, End = end });
    }

    /// <summary>
    /// 以文本形式返回 end - start，格式为 TimeSpan 常量格式 "[-][d.]hh:mm:ss[.fffffff]"。
    /// </summary>
    /// <param name="request">时间差请求。</param>
    /// <returns>时间差文本。</returns>
    public static string DiffFormatted(TimeDiffRequest request)
    {
        return (request.End - request.Start).ToString("c", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// 将任意值转换为时间：DateTime、DateTimeOffset、Unix 时间戳（秒）或时间文本。
    /// </summary>
    public static DateTime CoerceDateTime(object? value)
    {
        return CoerceDateTime(new TimeCoerceRequest { Value = value });
    }

    /// <summary>
    /// 将任意值转换为时间：DateTime、DateTimeOffset、Unix 时间戳（秒）或时间文本。
    /// </summary>
    /// <param name="request">转换请求。</param>
    /// <returns>转换后的时间；UTC 时间与时间戳按本地时间返回。</returns>
    /// <exception cref="FormatException">值为空或无法识别时抛出。</exception>
    public static DateTime CoerceDateTime(TimeCoerceRequest request)
    {
        switch (request.Value)
        {
            case DateTime { Kind: DateTimeKind.Utc } utc:
                return utc.ToLocalTime();
            case DateTime dateTime:
                return dateTime;
            case DateTimeOffset offset:
                return offset.LocalDateTime;
            case int or long:
                return DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(request.Value)).LocalDateTime;
        }

        // Text is read as a date first; text that is not a date but is an integer is a timestamp.
        var text = Convert.ToString(request.Value, CultureInfo.CurrentCulture)?.Trim();
        if (DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out var parsed))
            return parsed;
        if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var seconds))
            return DateTimeOffset.FromUnixTimeSeconds(seconds).LocalDateTime;

        throw new FormatException("无法识别的时间值：" + (string.IsNullOrEmpty(text) ? "(empty)" : text));
    }
}
