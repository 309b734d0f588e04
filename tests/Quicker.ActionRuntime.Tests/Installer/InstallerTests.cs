/*
 * Tests the installer's ownership entry point and its policies: argument checking in
 * InstallerOwnership.Main, which names the payload policy accepts as root files, how
 * InstallationPolicy picks an install plan, and how ProcessOwnershipPolicy closes or checks
 * processes running from the install directory. The process tests use fake leases and a fake
 * platform whose clock moves only when it is read or delayed, so timeouts elapse without real
 * waiting.
 */
using QuickerAgent.Installer;

namespace Quicker.ActionRuntime.Tests.Installer;

/// <summary>
/// Tests in this collection replace the process-wide Console.Error, so they must not run alongside
/// each other.
/// </summary>
[CollectionDefinition("InstallerConsole", DisableParallelization = true)]
public sealed class InstallerConsoleCollection { }

[Collection("InstallerConsole")]
public class InstallerOwnershipTests
{
    [Theory]
    [InlineData("Invalid ownership arguments.", "--mode")]
    [InlineData("Invalid ownership arguments.", "--mode", "close", "--mode", "verify")]
    [InlineData("Incomplete ownership arguments.", "--directory", @"C:\A", "--mode", "close")]
    [InlineData("Unsupported ownership mode.", "--directory", @"C:\A", "--install-key", @"Software\A", "--uninstall-key", @"Software\U", "--product", "P", "--executable", "P.exe", "--mode", "stop")]
    public void Main_rejects_bad_arguments_with_exit_code_2(string message, params string[] args)
    {
        var error = new StringWriter();
        TextWriter old = Console.Error;
        Console.SetError(error);
        // Console.Error is restored in finally so that a throwing Main cannot leave later tests
        // writing into this StringWriter.
        try { Assert.Equal(2, InstallerOwnership.Main(args)); }
        finally { Console.SetError(old); }
        // Each case trips a different check: a --mode with no value, a repeated --mode, missing
        // keys, and a complete set with the unknown mode "stop".
        Assert.Equal("INSTALLATION_OWNERSHIP_REJECTED: " + message, error.ToString().Trim());
    }
}

public class InstallerPolicyTests
{
    [Theory]
    [InlineData("QuickerAgent.exe", true)]
    [InlineData("rg.exe", true)]
    [InlineData("Helper.DLL", true)]
    [InlineData("notes.txt", false)]
    public void PayloadPolicy_reads_the_shipped_resource(string name, bool expected)
    {
        // Case does not matter: "Helper.DLL" is accepted while "notes.txt" is not.
        Assert.Equal(expected, PayloadPolicy.IsRootFile(name));
    }

    [Theory]
    [InlineData(@"C:\A", null, true, true, InstallPlan.Fresh)]
    [InlineData(@"C:\A", @"c:\a", true, true, InstallPlan.VerifiedSameDirectoryOverlay)]
    [InlineData(@"C:\A", @"C:\B", true, false, InstallPlan.TargetChanged)]
    [InlineData(@"C:\A", @"C:\A", true, false, InstallPlan.OverlayUnavailable)]
    [InlineData(@"C:\A", " ", true, true, InstallPlan.UnverifiedInstallation)]
    [InlineData(@"C:\A", null, false, true, InstallPlan.UnverifiedInstallation)]
    public void InstallationPolicy_plans(string final, string? registered, bool verified, bool overlay, InstallPlan expected)
    {
        // No registered directory with a verified target gives Fresh, and "c:\a" counts as the
        // same directory as "C:\A", so with overlay it plans an overlay. A blank registration or
        // an unverified target gives UnverifiedInstallation even where Fresh would otherwise
        // apply. Without overlay, the same directory gives OverlayUnavailable and a different one
        // gives TargetChanged.
        Assert.Equal(expected, InstallationPolicy.Plan(final, registered, verified, overlay));
    }
}

public class ProcessOwnershipPolicyTests
{
    private const string Dir = @"C:\Apps\Agent";

    /// <summary>
    /// A fake process lease. Its identity always carries the given path, and opening it fails when
    /// unreadable is set. A close request is always accepted but ends the process only when closes
    /// is true.
    /// </summary>
    private sealed class Proc(int pid, string name, string path, bool closes = false, bool unreadable = false) : IProcessLease
    {
        public readonly int Pid = pid;
        public readonly string Name = name;
        public readonly bool Unreadable = unreadable;
        public bool Exited;
        public ProcessIdentity ReadIdentity() => new ProcessIdentity(Pid, 1, path);
        public bool HasExited => Exited;
        public bool RequestWindowClose(int remainingMilliseconds) { Exited = closes; return true; }
        public void Dispose() { }
    }

    /// <summary>Clock moves by Step on every read and by the delay on every Delay.</summary>
    private sealed class Platform(params Proc[] processes) : IInstallationProcessPlatform
    {
        public long Now, Step;
        public ResolvedInstallationDirectory ResolveFinalDirectory(string directory) => new ResolvedInstallationDirectory(directory, true);
        public IEnumerable<ProcessCandidate> CaptureProcesses() => processes.Where(p => !p.Exited).Select(p => new ProcessCandidate(p.Pid, p.Name)).ToList();
        public IProcessLease OpenStableProcess(int pid)
        {
            Proc p = processes.Single(x => x.Pid == pid);
            return p.Unreadable ? throw new IOException("denied") : p;
        }
        /// <summary>
        /// With Step left at 0, only Delay advances time, so a wait ends once the policy's own
        /// delays add up to the timeout.
        /// </summary>
        public long MonotonicMilliseconds { get { long t = Now; Now += Step; return t; } }
        public void Delay(int milliseconds) => Now += milliseconds;
    }

    [Fact]
    public void CloseRoots_closes_an_owned_root()
    {
        // The second process has the same name and a path whose text begins with Dir, but it lives
        // in Agent2. It is therefore not owned, and only one close request is sent.
        var platform = new Platform(new Proc(7, "QuickerAgent.exe", Dir + @"\QuickerAgent.exe", closes: true), new Proc(8, "QuickerAgent.exe", @"C:\Apps\Agent2\QuickerAgent.exe"));
        ProcessStopResult result = ProcessOwnershipPolicy.CloseRoots(platform, Dir, 5000);
        Assert.Equal((true, "VERIFIED_ROOTS_CLOSED", 1), (result.Success, result.Code, result.RootCloseRequests));
    }

    [Theory]
    [InlineData(true, 1)]
    [InlineData(false, 0)]
    public void A_root_that_keeps_running_fails(bool close, int requests)
    {
        var platform = new Platform(new Proc(7, "quicker-agent.exe", Dir + @"\quicker-agent.exe"));
        // The process never exits. CloseRoots asks it to close once and then fails, while
        // VerifyClosed only watches and sends no request.
        ProcessStopResult result = close ? ProcessOwnershipPolicy.CloseRoots(platform, Dir, 500) : ProcessOwnershipPolicy.VerifyClosed(platform, Dir, 500);
        Assert.Equal((false, "PROCESS_STILL_RUNNING", requests), (result.Success, result.Code, result.RootCloseRequests));
    }

    [Theory]
    [InlineData("node.exe", "PROCESS_IDENTITY_UNAVAILABLE")]
    [InlineData("other.exe", "VERIFIED_ROOTS_CLOSED")]
    public void An_unreadable_identity_blocks_only_a_product_name(string name, string code)
    {
        var platform = new Platform(new Proc(9, name, Dir + @"\" + name, unreadable: true));
        // For node.exe an unreadable identity fails the check, while other.exe with the same
        // problem is skipped and the check passes.
        Assert.Equal(code, ProcessOwnershipPolicy.VerifyClosed(platform, Dir, 5000).Code);
    }

    [Fact]
    public void A_timeout_with_nothing_running_is_reported_as_a_timeout()
    {
        // Reads 0..4: the fourth read after the deadline is taken falls on the last check of the first pass.
        var platform = new Platform { Step = 1 };
        // With no processes, nothing can still be running, yet going past the deadline still
        // reports a failure rather than VERIFIED_ROOTS_CLOSED.
        ProcessStopResult result = ProcessOwnershipPolicy.VerifyClosed(platform, Dir, 4);
        Assert.Equal((false, "OWNERSHIP_CHECK_TIMEOUT"), (result.Success, result.Code));
    }
}
