/*
 * These interfaces define what the ownership policy works through: a platform that resolves the
 * target, lists processes, opens leases and keeps time, and a disposable per-process lease that
 * reports identity, exit state and window-close requests.
 */
using System;
using System.Collections.Generic;

namespace QuickerAgent.Installer
{
    public interface IInstallationProcessPlatform
    {
        ResolvedInstallationDirectory ResolveFinalDirectory(string directory);
        IEnumerable<ProcessCandidate> CaptureProcesses();
        IProcessLease OpenStableProcess(int pid);
        long MonotonicMilliseconds { get; }
        void Delay(int milliseconds);
    }
    public interface IProcessLease : IDisposable
    {
        ProcessIdentity ReadIdentity();
        bool HasExited { get; }
        bool RequestWindowClose(int remainingMilliseconds);
    }
    public enum InstallPlan { Fresh, VerifiedSameDirectoryOverlay, UnverifiedInstallation, TargetChanged, OverlayUnavailable }
}
