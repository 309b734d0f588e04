/*
 * Checks that AgentCompressedStep and XStepData read and write the same protobuf bytes, that both
 * keep fields they do not know, and that default values produce no bytes. The two types are
 * compared through one shared byte array, so any drift in field numbers or types between them
 * breaks these tests.
 */
using Google.Protobuf;
using QuickerRpc.AgentModel.Proto.V1;

namespace Quicker.ActionRuntime.Tests.Proto;

public class StepWireTests
{
    static AgentCompressedStep FullStep() => new()
    {
        StepRunnerKey = "sys:if", Note = "n", Disabled = true, Collapsed = true, DelayMs = -5, StepId = "s1",
        InputParams = { ["cond"] = new AgentCompressedInputParam { VarKey = "v", Value = "1" } },
        OutputParams = { ["out"] = "o" },
        IfSteps = { new AgentCompressedStep { StepRunnerKey = "then" } },
        ElseSteps = { new AgentCompressedStep { StepRunnerKey = "else" } },
    };

    [Fact]
    public void StepWithEveryFieldRoundTripsAcrossBothFiles()
    {
        var step = FullStep();
        var bytes = step.ToByteArray();
        Assert.Equal(step, AgentCompressedStep.Parser.ParseFrom(bytes));
        var x = XStepData.Parser.ParseFrom(bytes);
        // Re-serialising the XStepData gives the same bytes and the text forms match, so the field
        // names agree as well as the numbers.
        Assert.Equal(bytes, x.ToByteArray());
        Assert.Equal(step.ToString(), x.ToString());
    }

    [Fact]
    public void UnknownFieldsAreKept()
    {
        // Field 15 as a varint (tag 0x78), known to neither class.
        var bytes = FullStep().ToByteArray().Concat(new byte[] { 0x78, 0x07 }).ToArray();
        Assert.Equal(bytes, AgentCompressedStep.Parser.ParseFrom(bytes).ToByteArray());
        Assert.Equal(bytes, XStepData.Parser.ParseFrom(bytes).ToByteArray());
        // The unknown field survives a round trip but takes part in equality, so the parsed step
        // no longer equals a fresh one.
        Assert.NotEqual(FullStep(), AgentCompressedStep.Parser.ParseFrom(bytes));
    }

    [Fact]
    public void DefaultsAreNotWritten()
    {
        Assert.Empty(new AgentCompressedStep { StepRunnerKey = "", Disabled = false, DelayMs = 0 }.ToByteArray());
        Assert.Empty(new XStepData { Note = "", Collapsed = false, StepId = "" }.ToByteArray());
        Assert.Empty(new XStepParamData { VarKey = "", Value = "" }.ToByteArray());
    }
}
