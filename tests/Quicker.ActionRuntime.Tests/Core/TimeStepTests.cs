/*
 * Checks time steps: parsing a time from text with a given format, shifting it, taking the
 * difference between two times, reading the current UTC time, and failing the run on text that is
 * not a time.
 */
using static Quicker.ActionRuntime.Tests.Core.CoreTestPrograms;

namespace Quicker.ActionRuntime.Tests.Core;

public class TimeStepTests
{
    [Fact]
    public void GetCurrentTimeParsesAndComputeTimeShiftsAndDiffers()
    {
        // 2024-02-28 10:00 plus one day and two hours gives 2024-02-29 12:00, a date that exists
        // because 2024 is a leap year. The gap is 26 hours, or 93600 seconds, which the timespan
        // format writes as "1.02:00:00".
        var result = Run(
            Step("sys:getCurrentTime", new() { ["source"] = "fromString", ["timeStr"] = "2024-02-28 10:00:00", ["inputFormat"] = "yyyy-MM-dd HH:mm:ss", ["format"] = "yyyy-MM-dd" },
                new() { ["output"] = "t", ["formatted"] = "day" }),
            Step("sys:computeTime", new() { ["type"] = "endtime", ["time1"] = Var("t"), ["addDays"] = 1, ["addHours"] = 2 }, new() { ["output"] = "t2" }),
            Step("sys:computeTime", new() { ["type"] = "timespan", ["time1"] = Var("t"), ["time2"] = Var("t2") }, new() { ["output"] = "sec", ["formatted"] = "span" }),
            Step("sys:getCurrentTime", new() { ["useUtc"] = true }, new() { ["output"] = "now" }));

        Assert.True(result.IsSuccess, result.ErrorMessage);
        var vars = result.OutputVars!;
        Assert.Equal("2024-02-28", vars["day"]);
        Assert.Equal(new DateTime(2024, 2, 29, 12, 0, 0), vars["t2"]);
        Assert.Equal((93600.0, "1.02:00:00"), (vars["sec"], vars["span"]));
        var now = Assert.IsType<DateTime>(vars["now"]);
        Assert.Equal(DateTimeKind.Utc, now.Kind);
        // The current UTC time must fall within one minute before the check.
        Assert.InRange(DateTime.UtcNow - now, TimeSpan.Zero, TimeSpan.FromMinutes(1));
    }

    [Fact]
    public void UnreadableTimeValueFailsTheRun()
    {
        // Unparsable input to getdate should fail the run, and the error message should quote the
        // bad text.
        var result = Run(Step("sys:computeTime", new() { ["type"] = "getdate", ["time1"] = "not a time" }, new() { ["output"] = "d" }));

        Assert.False(result.IsSuccess);
        Assert.Contains("not a time", result.ErrorMessage);
    }
}
