/*
 * Supplies the real operating-system side of the ownership checks: re-verifying the installation
 * target, listing running processes, opening per-process leases, and giving a monotonic clock and
 * a sleep. The verify delegate passed in at construction is called afresh on every
 * ResolveFinalDirectory call, so a target that changed since startup fails with an IOException.
 * When a pid list is supplied, only those processes are listed; otherwise a system-wide Toolhelp
 * snapshot is walked.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace QuickerAgent.Installer
{
    public sealed class NativeInstallationProcessPlatform : IInstallationProcessPlatform
    {
        private readonly Func<ResolvedInstallationDirectory> verify;
        /// <summary>
        /// When non-null, CaptureProcesses lists only these pids instead of taking a snapshot; the
        /// entry point passes null.
        /// </summary>
        private readonly int[] fixturePids;
        /// <summary>
        /// Started at construction, so MonotonicMilliseconds counts from platform creation and is
        /// not moved by wall-clock changes.
        /// </summary>
        private readonly Stopwatch clock = Stopwatch.StartNew();
        public NativeInstallationProcessPlatform(Func<ResolvedInstallationDirectory> verifyTarget, int[] ownedFixturePids)
        {
            verify = verifyTarget;
            fixturePids = ownedFixturePids;
        }
        public ResolvedInstallationDirectory ResolveFinalDirectory(string directory)
        {
            ResolvedInstallationDirectory current = verify();
            // The comparison ignores case, so C:\App and c:\app match; any other difference aborts
            // the run.
            if (!string.Equals(current.FinalPath, NativeInstallationPaths.DirectoryTarget(directory).FinalPath, StringComparison.OrdinalIgnoreCase)) throw new IOException("Changed installation target.");
            return current;
        }
        public IEnumerable<ProcessCandidate> CaptureProcesses()
        {
            List<ProcessCandidate> rows = new List<ProcessCandidate>();
            if (fixturePids != null) foreach (int pid in fixturePids) Add(rows, pid);
            else using (Microsoft.Win32.SafeHandles.SafeFileHandle snapshot = Win32.CreateToolhelp32Snapshot(0x2, 0))
            {
                if (snapshot.IsInvalid) throw new IOException("Cannot capture process candidates.");
                // Size must be set before the first call, as the Win32 API requires for this
                // structure.
                Win32.ProcessEntry entry = new Win32.ProcessEntry { Size = (uint)System.Runtime.InteropServices.Marshal.SizeOf(typeof(Win32.ProcessEntry)) };
                // Error 18 on the first call is taken as an empty process list rather than as a
                // failure.
                if (!Win32.Process32First(snapshot, ref entry)) { if (System.Runtime.InteropServices.Marshal.GetLastWin32Error() == 18) return rows; throw new IOException("Cannot enumerate processes."); }
                do rows.Add(new ProcessCandidate((int)entry.Pid, entry.Name)); while (Win32.Process32Next(snapshot, ref entry));
                // Once the loop ends, only error 18 counts as a finished walk; any other code
                // means the list may be partial, so it throws instead of returning it.
                if (System.Runtime.InteropServices.Marshal.GetLastWin32Error() != 18) throw new IOException("Process enumeration incomplete.");
            }
            return rows;
        }
        private static void Add(List<ProcessCandidate> rows, int pid)
        {
            // GetProcessById throws ArgumentException when the pid is not running, so exited pids
            // are dropped silently; ".exe" is appended so the names have the same form as snapshot
            // names.
            try { using (Process process = Process.GetProcessById(pid)) rows.Add(new ProcessCandidate(pid, process.ProcessName + ".exe")); }
            catch (ArgumentException) { }
        }
        public IProcessLease OpenStableProcess(int pid)
        {
            // A process that exits before it can be opened yields an ExitedLease instead of an
            // error.
            try { return new NativeProcessLease(pid); }
            catch (ProcessAlreadyExited) { return new ExitedLease(); }
        }
        public long MonotonicMilliseconds { get { return clock.ElapsedMilliseconds; } }
        public void Delay(int milliseconds) { System.Threading.Thread.Sleep(milliseconds); }
    }
}
