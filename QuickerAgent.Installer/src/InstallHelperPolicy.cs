/*
 * Guards an in-place per-user installation through checks that feed into one another.
 * NativeInstallationPaths turns a requested folder into its final local form and rejects paths
 * without a drive letter, UNC paths, reparse, offline or recall-on-access entries and
 * case-sensitive ancestors. InstallationRegistration uses those resolved paths to match the
 * per-user registry record, the installed image, the uninstaller and the listed program resources
 * against the requested folder. PayloadPolicy supplies the cloud-folder and resource name lists
 * from an embedded JSON resource. ProcessOwnershipPolicy polls processes, holds a lease on each
 * one whose image lies in the folder, asks the root executables to close and succeeds only after
 * two polls in a row find nothing running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace QuickerAgent.Installer
{
    /// <summary>
    /// Identifies one process instance by PID, kernel creation time and fully resolved image path,
    /// so a reused PID or a swapped image does not compare equal.
    /// </summary>
    public sealed class ProcessIdentity
    {
        public readonly int Pid;
        public readonly long CreationTime;
        public readonly string FinalImagePath;
        public ProcessIdentity(int pid, long creationTime, string finalImagePath)
        {
            Pid = pid;
            CreationTime = creationTime;
            FinalImagePath = finalImagePath;
        }
        /// <summary>
        /// All three parts must match; only the path ignores case, in line with the
        /// case-insensitive folders that DirectoryTarget requires.
        /// </summary>
        public bool Same(ProcessIdentity other)
        {
            return other != null && Pid == other.Pid && CreationTime == other.CreationTime &&
                string.Equals(FinalImagePath, other.FinalImagePath, StringComparison.OrdinalIgnoreCase);
        }
        public string Key
        {
            // Builds a string such as "412:133500000000000000:C:\APPS\AGENT\NODE.EXE", used to
            // tell apart processes captured across polls.
            get { return Pid + ":" + CreationTime + ":" + FinalImagePath.ToUpperInvariant(); }
        }
    }

    /// <summary>
    /// One entry from a process snapshot. ImageName may be blank, and Potential treats a blank name
    /// as possibly one of the product's processes.
    /// </summary>
    public sealed class ProcessCandidate
    {
        public readonly int Pid;
        public readonly string ImageName;
        public ProcessCandidate(int pid, string imageName)
        {
            Pid = pid;
            ImageName = imageName;
        }
    }

    /// <summary>
    /// Check refuses to run unless the flag is true. DirectoryTarget only ever builds this with
    /// true, after checking every existing ancestor.
    /// </summary>
    public sealed class ResolvedInstallationDirectory
    {
        public readonly string FinalPath;
        public readonly bool CaseInsensitiveAncestorsVerified;
        public ResolvedInstallationDirectory(string finalPath, bool verified)
        {
            FinalPath = finalPath;
            CaseInsensitiveAncestorsVerified = verified;
        }
    }

    /// <summary>
    /// Code holds the outcome label that Check returns, and RootCloseRequests counts the WM_CLOSE
    /// passes sent before that outcome.
    /// </summary>
    public sealed class ProcessStopResult
    {
        public readonly bool Success;
        public readonly string Code;
        public readonly int RootCloseRequests;
        public ProcessStopResult(bool success, string code, int requests)
        {
            Success = success;
            Code = code;
            RootCloseRequests = requests;
        }
    }

    public static class ProcessOwnershipPolicy
    {
        /// <summary>
        /// Decides whether a process whose identity could not be read must block the stop. Blank
        /// names and the five known image names count; any other name is skipped.
        /// </summary>
        private static bool Potential(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return true;
            foreach (string expected in new[] { "quicker-agent.exe", "QuickerAgent.exe", "node.exe", "qkrpc.exe", "rg.exe" })
                if (string.Equals(name, expected, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }
        /// <summary>
        /// Matches only the two root executables that sit directly in the folder, so a file with
        /// the same name in a subfolder is not a root.
        /// </summary>
        private static bool Root(string path, string directory)
        {
            return string.Equals(path, directory + @"\quicker-agent.exe", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(path, directory + @"\QuickerAgent.exe", StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Asks each running root process once to close its windows, then keeps polling until the
        /// folder has no running owned process or the timeout passes.
        /// </summary>
        public static ProcessStopResult CloseRoots(IInstallationProcessPlatform platform, string directory, int timeoutMs)
        { return Check(platform, directory, timeoutMs, true); }
        /// <summary>
        /// Sends nothing. It fails with PROCESS_STILL_RUNNING as soon as any owned process is still
        /// alive.
        /// </summary>
        public static ProcessStopResult VerifyClosed(IInstallationProcessPlatform platform, string directory, int timeoutMs)
        { return Check(platform, directory, timeoutMs, false); }
        /// <summary>
        /// Shared polling loop. Leases collected in owned stay open across passes, so a process
        /// seen once is checked on every later pass even if a new snapshot no longer lists it. The
        /// finally block closes them on every return.
        /// </summary>
        private static ProcessStopResult Check(IInstallationProcessPlatform platform, string directory, int timeoutMs, bool allowClose)
        {
            var owned = new Dictionary<string, Owned>(StringComparer.OrdinalIgnoreCase);
            int requests = 0;
            long deadline;
            ResolvedInstallationDirectory resolved;
            string prefix;
            int stableIterations;
            bool previousSeenRunning;
            try
            {
                // The checked add turns an overflowing deadline into an exception, which the outer
                // catch reports as OWNERSHIP_CHECK_FAILED.
                deadline = checked(platform.MonotonicMilliseconds + timeoutMs);
                resolved = platform.ResolveFinalDirectory(directory);
                if (resolved == null || !resolved.CaseInsensitiveAncestorsVerified || string.IsNullOrWhiteSpace(resolved.FinalPath) || timeoutMs <= 0)
                    return new ProcessStopResult(false, "INSTALL_TARGET_UNVERIFIED", requests);
                // Dropping the trailing backslash and adding one back in the StartsWith test keeps
                // "C:\Apps\Agent2\x.exe" from matching the folder "C:\Apps\Agent".
                prefix = resolved.FinalPath.TrimEnd('\\');
                stableIterations = 0;
                previousSeenRunning = false;
                // The deadline is re-checked after every platform call, because each call can
                // block and a late pass must not report success.
                while (true)
                {
                    if (platform.MonotonicMilliseconds >= deadline)
                        return new ProcessStopResult(false, previousSeenRunning ? "PROCESS_STILL_RUNNING" : "OWNERSHIP_CHECK_TIMEOUT", requests);
                    IEnumerable<ProcessCandidate> candidates = platform.CaptureProcesses();
                    if (platform.MonotonicMilliseconds >= deadline)
                        return new ProcessStopResult(false, "OWNERSHIP_CHECK_TIMEOUT", requests);
                    foreach (ProcessCandidate candidate in candidates)
                    {
                        if (platform.MonotonicMilliseconds >= deadline)
                            return new ProcessStopResult(false, "OWNERSHIP_CHECK_TIMEOUT", requests);
                        IProcessLease lease;
                        try { lease = platform.OpenStableProcess(candidate.Pid); }
                        catch { lease = null; }
                        if (platform.MonotonicMilliseconds >= deadline)
                        {
                            if (lease != null) lease.Dispose();
                            return new ProcessStopResult(false, "OWNERSHIP_CHECK_TIMEOUT", requests);
                        }
                        if (lease == null)
                        {
                            if (Potential(candidate.ImageName)) return new ProcessStopResult(false, "PROCESS_IDENTITY_UNAVAILABLE", requests);
                            continue;
                        }
                        ProcessIdentity identity;
                        try
                        {
                            // A process that has already exited is dropped here. If HasExited
                            // throws, identity stays null and the same name test below decides.
                            if (lease.HasExited) { lease.Dispose(); continue; }
                            identity = lease.ReadIdentity();
                        }
                        catch { identity = null; }
                        if (platform.MonotonicMilliseconds >= deadline)
                        {
                            lease.Dispose();
                            return new ProcessStopResult(false, "OWNERSHIP_CHECK_TIMEOUT", requests);
                        }
                        // The identity must carry a creation time, a resolved path and the PID
                        // that was asked for, or the lease cannot vouch for that process.
                        if (identity == null || identity.CreationTime <= 0 || string.IsNullOrWhiteSpace(identity.FinalImagePath) || identity.Pid != candidate.Pid)
                        {
                            lease.Dispose();
                            if (Potential(candidate.ImageName)) return new ProcessStopResult(false, "PROCESS_IDENTITY_UNAVAILABLE", requests);
                            continue;
                        }
                        if (!identity.FinalImagePath.StartsWith(prefix + @"\", StringComparison.OrdinalIgnoreCase)) { lease.Dispose(); continue; }
                        // A process already held from an earlier pass keeps its first lease, and
                        // the duplicate lease is closed.
                        if (owned.ContainsKey(identity.Key)) { lease.Dispose(); continue; }
                        owned.Add(identity.Key, new Owned(lease, identity, Root(identity.FinalImagePath, prefix)));
                    }
                    bool seenRunning = false;
                    foreach (Owned entry in owned.Values)
                    {
                        // Re-reading the identity on every pass catches a lease whose creation
                        // time or image path no longer matches. A throw here goes to the outer
                        // catch.
                        if (!entry.Identity.Same(entry.Lease.ReadIdentity()))
                            return new ProcessStopResult(false, "PROCESS_IDENTITY_CHANGED", requests);
                        bool exited = entry.Lease.HasExited;
                        if (platform.MonotonicMilliseconds >= deadline)
                            return new ProcessStopResult(false, "OWNERSHIP_CHECK_TIMEOUT", requests);
                        if (!exited)
                        {
                            seenRunning = true;
                            if (!allowClose)
                                return new ProcessStopResult(false, "PROCESS_STILL_RUNNING", requests);
                            // Requested limits each root to one WM_CLOSE pass. Non-root children
                            // are only waited on, never asked to close.
                            if (entry.Root && !entry.Requested)
                            {
                                entry.Requested = true;
                                requests++;
                                // The close call gets the time left until the deadline, at least 1
                                // ms. Since the deadline is now plus an int timeout, the remainder
                                // fits in an int.
                                if (!entry.Lease.RequestWindowClose(unchecked((int)Math.Max(1L, deadline - platform.MonotonicMilliseconds))))
                                    return new ProcessStopResult(false, "ROOT_CLOSE_UNAVAILABLE", requests);
                            }
                        }
                    }
                    // Success needs two clean passes in a row. For example: pass 1 sees the root
                    // running and sends a close, pass 2 sees it gone (count 1), pass 3 sees it
                    // gone again (count 2) and reports VERIFIED_ROOTS_CLOSED.
                    stableIterations = seenRunning ? 0 : stableIterations + 1;
                    if (platform.MonotonicMilliseconds >= deadline)
                        return new ProcessStopResult(false, "OWNERSHIP_CHECK_TIMEOUT", requests);
                    if (stableIterations >= 2) return new ProcessStopResult(true, "VERIFIED_ROOTS_CLOSED", requests);
                    if (platform.MonotonicMilliseconds >= deadline)
                        return new ProcessStopResult(false, seenRunning ? "PROCESS_STILL_RUNNING" : "OWNERSHIP_CHECK_TIMEOUT", requests);
                    previousSeenRunning = seenRunning;
                    // Waits at most 50 ms between passes, and less when the deadline is closer, so
                    // the last pass still runs before time is up.
                    platform.Delay(Math.Min(50, unchecked((int)Math.Max(1L, deadline - platform.MonotonicMilliseconds))));
                }
            }
            catch { return new ProcessStopResult(false, "OWNERSHIP_CHECK_FAILED", requests); }
            finally
            {
                foreach (Owned entry in owned.Values) entry.Lease.Dispose();
            }
        }
        /// <summary>
        /// One held process: its lease, the identity taken when it was first seen, whether it is a
        /// root executable, and whether its close request has been sent.
        /// </summary>
        private sealed class Owned
        {
            public readonly IProcessLease Lease;
            public readonly ProcessIdentity Identity;
            public readonly bool Root;
            public bool Requested;
            public Owned(IProcessLease lease, ProcessIdentity identity, bool root)
            {
                Lease = lease;
                Identity = identity;
                Root = root;
            }
        }
    }

    public static class InstallationPolicy
    {
        /// <summary>
        /// Checks run in this order. Any unverified input, including a registered folder that is
        /// present but blank, gives UnverifiedInstallation. No registration gives Fresh. A
        /// different folder wins over a missing overlay, so only a matching folder with overlay
        /// available is VerifiedSameDirectoryOverlay.
        /// </summary>
        public static InstallPlan Plan(string finalDirectory, string registeredFinalDirectory, bool productIdentityVerified, bool overlayAvailable)
        {
            if (!productIdentityVerified || string.IsNullOrWhiteSpace(finalDirectory) ||
                (registeredFinalDirectory != null && string.IsNullOrWhiteSpace(registeredFinalDirectory)))
                return InstallPlan.UnverifiedInstallation;
            if (registeredFinalDirectory == null) return InstallPlan.Fresh;
            if (!string.Equals(finalDirectory, registeredFinalDirectory, StringComparison.OrdinalIgnoreCase))
                return InstallPlan.TargetChanged;
            if (!overlayAvailable) return InstallPlan.OverlayUnavailable;
            return InstallPlan.VerifiedSameDirectoryOverlay;
        }
    }

    public static class PayloadPolicy
    {
        /// <summary>
        /// Shape of the embedded JSON policy. Every array must be present, and entries are compared
        /// against lower-cased names, so they must be written in lower case to match.
        /// </summary>
        [DataContract]
        private sealed class Rules
        {
            [DataMember(Name = "directories")] public string[] Directories { get; set; }
            [DataMember(Name = "cloudDirectories")] public string[] CloudDirectories { get; set; }
            [DataMember(Name = "files")] public string[] Files { get; set; }
            [DataMember(Name = "extensions")] public string[] Extensions { get; set; }
            [DataMember(Name = "patterns")] public string[] Patterns { get; set; }
        }
        /// <summary>
        /// Loaded once, when the type is first used. A missing or incomplete resource makes the
        /// type initializer throw, and every later use of PayloadPolicy then fails too.
        /// </summary>
        private static readonly Rules Policy = Load();
        private static Rules Load()
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("QuickerAgent.Installer.Payload"))
            {
                if (stream == null) throw new IOException("Missing embedded installer payload policy.");
                var rules = (Rules)new DataContractJsonSerializer(typeof(Rules)).ReadObject(stream);
                if (rules.Directories == null || rules.CloudDirectories == null || rules.Files == null || rules.Extensions == null || rules.Patterns == null)
                    throw new IOException("Invalid payload policy.");
                return rules;
            }
        }
        /// <summary>
        /// Lower-cases only the name being looked up, not the list, and compares ordinally.
        /// </summary>
        private static bool Has(string[] values, string name) { return Array.IndexOf(values, name.ToLowerInvariant()) >= 0; }
        public static bool IsDirectory(string name) { return Has(Policy.Directories, name); }
        public static bool IsCloudPath(string path, bool directory)
        {
            // Each path segment is tested against every cloud entry. An entry ending in "*"
            // matches by prefix, so a pattern such as "sync*" would match the segment "sync-01".
            // For a file the last segment, the file name, is skipped.
            string[] parts = path.Replace('/', '\\').ToLowerInvariant().Split('\\');
            for (int i = 0; i < parts.Length - (directory ? 0 : 1); i++)
                foreach (string pattern in Policy.CloudDirectories)
                    if (pattern.EndsWith("*", StringComparison.Ordinal) ? parts[i].StartsWith(pattern.Substring(0, pattern.Length - 1), StringComparison.Ordinal) : parts[i] == pattern) return true;
            return false;
        }
        public static bool IsRootFile(string name)
        {
            // Only a bare file name qualifies; anything with a folder part is rejected first.
            if (Path.GetFileName(name) != name) return false;
            name = name.ToLowerInvariant();
            // Path.GetExtension keeps the leading dot, so extension entries must include it, such
            // as ".dll". Patterns are unanchored regular expressions unless they anchor
            // themselves.
            if (Has(Policy.Files, name) || Has(Policy.Extensions, Path.GetExtension(name))) return true;
            foreach (string pattern in Policy.Patterns)
                if (Regex.IsMatch(name, pattern, RegexOptions.CultureInvariant)) return true;
            return false;
        }
    }

    public static class NativeInstallationPaths
    {
        /// <summary>
        /// Attribute bits that mark links, offline files or files fetched on open or on access. Any
        /// of them on a path or an ancestor stops resolution.
        /// </summary>
        private const uint UnsafeAttributes = Win32.FILE_ATTRIBUTE_REPARSE_POINT | Win32.FILE_ATTRIBUTE_OFFLINE |
            Win32.FILE_ATTRIBUTE_RECALL_ON_OPEN | Win32.FILE_ATTRIBUTE_RECALL_ON_DATA_ACCESS;
        public static void EnsureLocalPath(string path) { EnsureLocalPath(path, true); }
        public static void EnsureLocalPath(string path, bool directory)
        {
            // Requires the "X:\" or "X:/" form, which rules out relative paths and UNC paths
            // before any file-system call is made.
            if (string.IsNullOrWhiteSpace(path) || path.Length < 3 || path[1] != ':' || (path[2] != '\\' && path[2] != '/'))
                throw new IOException("An absolute local installation path is required.");
            if (PayloadPolicy.IsCloudPath(path, directory)) throw new IOException("Cloud synchronization paths are not an installation/image probe target.");
        }
        private static void CheckHandleMetadata(SafeFileHandle handle)
        {
            Win32.AttributeTag tag;
            // Reads the attribute tag from the opened handle itself. This checks the object
            // actually opened, not only what the path-based attribute read reported earlier.
            if (!Win32.GetAttributeTag(handle, Win32.FileAttributeTagInfo, out tag, 8) ||
                (tag.Attributes & UnsafeAttributes) != 0)
                throw new IOException("Reparse/cloud or unverifiable path metadata.");
        }
        private static void CheckParentMetadata(string path)
        {
            // Rebuilds the parent path one component at a time from the drive root and reads each
            // one's attributes. A missing ancestor throws from File.GetAttributes.
            string current = Path.GetDirectoryName(Path.GetFullPath(path));
            if (string.IsNullOrEmpty(current)) return;
            string root = Path.GetPathRoot(current);
            string rest = current.Substring(root.Length);
            foreach (string part in rest.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                root = Path.Combine(root, part);
                if ((File.GetAttributes(root) & (FileAttributes)UnsafeAttributes) != 0)
                    throw new IOException("Redirected/cloud image ancestry is not probed.");
            }
        }
        /// <summary>
        /// Returns the normalized local path of an existing file or directory after checking its
        /// ancestors, its own attributes and the opened handle's attribute tag. Any failure throws
        /// IOException or a file-system exception.
        /// </summary>
        public static string Final(string path, bool directory)
        {
            EnsureLocalPath(path, directory);
            CheckParentMetadata(path);
            if ((File.GetAttributes(path) & (FileAttributes)UnsafeAttributes) != 0)
                throw new IOException("Reparse/cloud image paths are unsupported.");
            // FILE_FLAG_OPEN_REPARSE_POINT opens a link itself instead of its target, so a link
            // surfaces in the attribute tag rather than being followed. Backup semantics are
            // needed to open a directory.
            using (SafeFileHandle handle = Win32.CreateFile(path, Win32.FILE_READ_ATTRIBUTES, Win32.FILE_SHARE_READ | Win32.FILE_SHARE_WRITE | Win32.FILE_SHARE_DELETE, IntPtr.Zero, Win32.OPEN_EXISTING, Win32.FILE_FLAG_OPEN_REPARSE_POINT | (directory ? Win32.FILE_FLAG_BACKUP_SEMANTICS : 0), IntPtr.Zero))
            {
                if (handle.IsInvalid) throw new IOException("Cannot open an installation path.");
                CheckHandleMetadata(handle);
                var builder = new StringBuilder(32768);
                uint length = Win32.GetFinalPathNameByHandle(handle, builder, (uint)builder.Capacity, 0);
                // A return value equal to or above the buffer size means the path did not fit, so
                // a truncated path is never used.
                if (length == 0 || length >= builder.Capacity) throw new IOException("Cannot resolve an installation path.");
                string final = builder.ToString();
                // With flags 0 the final path comes back in "\\?\" form. The "\\?\UNC\" form means
                // a network location and is rejected.
                if (!final.StartsWith("\\\\?\\", StringComparison.Ordinal) || final.StartsWith("\\\\?\\UNC\\", StringComparison.OrdinalIgnoreCase))
                    throw new IOException("A local Windows installation directory is required.");
                final = final.Substring(4);
                // For example "\\?\C:\Apps\Agent" becomes "C:\Apps\Agent", while a bare root such
                // as "C:\" keeps its backslash.
                return final.Length > 3 ? final.TrimEnd('\\') : final;
            }
        }
        /// <summary>
        /// Resolves a folder that may not exist yet. The deepest existing ancestor is resolved and
        /// checked, and the missing components are appended unchanged.
        /// </summary>
        public static ResolvedInstallationDirectory DirectoryTarget(string directory)
        {
            EnsureLocalPath(directory);
            string requested = Path.GetFullPath(directory).TrimEnd('\\');
            // Length 3 or less after trimming means a drive root such as "C:", which is never
            // accepted as an install folder.
            if (requested.Length <= 3 || requested.StartsWith("\\\\", StringComparison.Ordinal)) throw new IOException("A local non-root installation directory is required.");
            string current = Path.GetPathRoot(requested);
            var missing = new List<string>();
            bool absent = false;
            foreach (string part in requested.Substring(current.Length).Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Once one component is missing, every later component is treated as missing
                // without touching the disk. For "C:\Apps\Agent\v2" with only C:\Apps present,
                // missing becomes [Agent, v2].
                if (absent) missing.Add(part);
                else
                {
                    string next = Path.Combine(current, part);
                    uint attributes;
                    try { attributes = unchecked((uint)File.GetAttributes(next)); }
                    catch (FileNotFoundException) { absent = true; missing.Add(part); continue; }
                    catch (DirectoryNotFoundException) { absent = true; missing.Add(part); continue; }
                    // Each existing ancestor must be a real directory without any of the unsafe
                    // bits. A file in the chain is rejected as well.
                    if ((attributes & UnsafeAttributes) != 0 || (attributes & Win32.FILE_ATTRIBUTE_DIRECTORY) == 0)
                        throw new IOException("Reparse/cloud or invalid installation ancestry.");
                    current = next;
                }
            }
            string final = Final(current, true);
            // Walks from the resolved folder up to the drive root. Path.GetDirectoryName returns
            // null at the root, which ends the loop, so every existing level is checked for the
            // per-directory case-sensitive flag.
            for (string path = final; !string.IsNullOrEmpty(path); path = Path.GetDirectoryName(path))
            {
                using (SafeFileHandle handle = Win32.CreateFile(path, Win32.FILE_READ_ATTRIBUTES, Win32.FILE_SHARE_READ | Win32.FILE_SHARE_WRITE | Win32.FILE_SHARE_DELETE, IntPtr.Zero, Win32.OPEN_EXISTING, Win32.FILE_FLAG_OPEN_REPARSE_POINT | Win32.FILE_FLAG_BACKUP_SEMANTICS, IntPtr.Zero))
                {
                    uint flags;
                    if (handle.IsInvalid || !Win32.GetFileInformationByHandleEx(handle, Win32.FileCaseSensitiveInfo, out flags, 4) ||
                        (flags & Win32.FILE_CS_FLAG_CASE_SENSITIVE_DIR) != 0)
                        throw new IOException("Case-sensitive or unverifiable installation ancestry.");
                    CheckHandleMetadata(handle);
                }
            }
            // Continuing the example, C:\Apps resolves first, and the result becomes
            // C:\Apps\Agent\v2 with CaseInsensitiveAncestorsVerified set.
            foreach (string part in missing) final = Path.Combine(final, part);
            return new ResolvedInstallationDirectory(final, true);
        }
    }

    /// <summary>
    /// Raw registration state. Directory, DisplayName and UninstallCommand are null when their key
    /// is absent or the value is not a string.
    /// </summary>
    public sealed class InstallationRecord
    {
        public bool InstallKeyExists;
        public bool UninstallKeyExists;
        public bool ForeignRootExists;
        public string Directory;
        public string DisplayName;
        public string UninstallCommand;
    }

    public static class InstallationRegistration
    {
        /// <summary>
        /// Looks only at top-level names that the policy recognizes. Each must be a directory
        /// exactly when the policy lists it as a directory, and then its whole contents are
        /// checked.
        /// </summary>
        private static void VerifyProgramResources(string target)
        {
            foreach (string entry in Directory.EnumerateFileSystemEntries(target))
            {
                string name = Path.GetFileName(entry);
                if (PayloadPolicy.IsDirectory(name) || PayloadPolicy.IsRootFile(name))
                {
                    bool directory = (File.GetAttributes(entry) & FileAttributes.Directory) != 0;
                    if (directory != PayloadPolicy.IsDirectory(name)) throw new IOException("Unexpected program file/directory type.");
                    VerifyProgramEntry(entry);
                }
            }
        }
        /// <summary>
        /// Recurses through every child of a recognized directory with no name filter. Any reparse,
        /// offline or recall attribute, or a cloud-pattern path, anywhere inside throws.
        /// </summary>
        private static void VerifyProgramEntry(string path)
        {
            NativeInstallationPaths.EnsureLocalPath(Path.GetDirectoryName(path));
            uint attributes = unchecked((uint)File.GetAttributes(path));
            const uint unsafeAttributes = Win32.FILE_ATTRIBUTE_REPARSE_POINT | Win32.FILE_ATTRIBUTE_OFFLINE | Win32.FILE_ATTRIBUTE_RECALL_ON_OPEN | Win32.FILE_ATTRIBUTE_RECALL_ON_DATA_ACCESS;
            if ((attributes & unsafeAttributes) != 0) throw new IOException("Linked or cloud program resources are not an owned overlay target.");
            if ((attributes & Win32.FILE_ATTRIBUTE_DIRECTORY) != 0)
            {
                NativeInstallationPaths.EnsureLocalPath(path);
                foreach (string child in Directory.EnumerateFileSystemEntries(path)) VerifyProgramEntry(child);
            }
        }
        public static InstallationRecord Read(string installKey, string uninstallKey)
        {
            // Both keys must be relative paths under Software, because they are opened under fixed
            // hives below.
            if (!installKey.StartsWith(@"Software\", StringComparison.OrdinalIgnoreCase) || !uninstallKey.StartsWith(@"Software\", StringComparison.OrdinalIgnoreCase))
                throw new IOException("Unsupported registration namespace.");
            var record = new InstallationRecord();
            // The per-user record is read from the 64-bit registry view. Its values become the
            // reference for the checks that follow.
            using (RegistryKey users = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
            using (RegistryKey install = users.OpenSubKey(installKey, false))
            using (RegistryKey uninstall = users.OpenSubKey(uninstallKey, false))
            {
                record.InstallKeyExists = install != null;
                record.UninstallKeyExists = uninstall != null;
                record.Directory = install == null ? null : install.GetValue("InstallLocation") as string;
                record.DisplayName = uninstall == null ? null : uninstall.GetValue("DisplayName") as string;
                record.UninstallCommand = uninstall == null ? null : uninstall.GetValue("UninstallString") as string;
            }
            // Any copy of either key under the machine hive marks a conflicting root, whatever its
            // contents.
            using (RegistryKey machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (RegistryKey installRoot = machine.OpenSubKey(installKey, false))
            using (RegistryKey uninstallRoot = machine.OpenSubKey(uninstallKey, false))
                record.ForeignRootExists = installRoot != null || uninstallRoot != null;
            using (RegistryKey users32 = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32))
            using (RegistryKey installLegacy = users32.OpenSubKey(installKey, false))
            using (RegistryKey uninstallLegacy = users32.OpenSubKey(uninstallKey, false))
            {
                // A 32-bit per-user copy is accepted only if it mirrors the 64-bit read exactly,
                // in which keys exist and in all three values. Any difference marks a conflict.
                if (installLegacy != null || uninstallLegacy != null)
                    record.ForeignRootExists = record.ForeignRootExists || (installLegacy != null) != record.InstallKeyExists ||
                        (uninstallLegacy != null) != record.UninstallKeyExists ||
                        (installLegacy == null ? null : installLegacy.GetValue("InstallLocation") as string) != record.Directory ||
                        (uninstallLegacy == null ? null : uninstallLegacy.GetValue("DisplayName") as string) != record.DisplayName ||
                        (uninstallLegacy == null ? null : uninstallLegacy.GetValue("UninstallString") as string) != record.UninstallCommand;
            }
            return record;
        }
        /// <summary>
        /// Accepts only a quoted path followed by "/currentuser". For example
        /// "\"C:\Apps\Agent\Uninstall X.exe\" /currentuser" yields the quoted path. An empty "" or
        /// a missing closing quote gives end below 2 and throws.
        /// </summary>
        private static string UninstallPath(string command)
        {
            if (string.IsNullOrWhiteSpace(command) || command[0] != '"') throw new IOException("Unverified uninstall record.");
            int end = command.IndexOf('"', 1);
            if (end < 2 || command.Substring(end + 1).Trim() != "/currentuser") throw new IOException("Unverified uninstall record.");
            return command.Substring(1, end - 1);
        }
        /// <summary>
        /// Returns the resolved target only when it is a fresh empty or missing folder, or an
        /// existing registration that matches on every point. Each mismatch throws IOException, and
        /// the checks run from cheapest to most expensive.
        /// </summary>
        public static ResolvedInstallationDirectory Verify(string directory, InstallationRecord record, string product, string executable)
        {
            if (string.IsNullOrWhiteSpace(product) || Path.GetFileName(executable) != executable) throw new IOException("Invalid product identity.");
            ResolvedInstallationDirectory requested = NativeInstallationPaths.DirectoryTarget(directory);
            if (record.ForeignRootExists) throw new IOException("Conflicting installation roots.");
            if (!record.InstallKeyExists && !record.UninstallKeyExists)
            {
                // With no registration at all, the folder must be missing or empty. Reading one
                // entry is enough to reject it.
                if (Directory.Exists(requested.FinalPath))
                    using (IEnumerator<string> enumerator = Directory.EnumerateFileSystemEntries(requested.FinalPath).GetEnumerator())
                        if (enumerator.MoveNext()) throw new IOException("A nonempty unregistered target is not a fresh installation.");
                return requested;
            }
            // Both keys, the exact product display name and a non-blank location are required
            // before any path comparison.
            if (!record.InstallKeyExists || !record.UninstallKeyExists || record.DisplayName != product || string.IsNullOrWhiteSpace(record.Directory))
                throw new IOException("Partial or unknown product registration.");
            ResolvedInstallationDirectory recorded = NativeInstallationPaths.DirectoryTarget(record.Directory);
            if (!string.Equals(requested.FinalPath, recorded.FinalPath, StringComparison.OrdinalIgnoreCase)) throw new IOException("Installation directory changed.");
            // Final throws on a linked or cloud image. Comparing the result with the requested
            // folder plus the executable name also rejects an image that resolves anywhere else.
            string image = NativeInstallationPaths.Final(Path.Combine(recorded.FinalPath, executable), false);
            if (!string.Equals(image, Path.Combine(requested.FinalPath, executable), StringComparison.OrdinalIgnoreCase) ||
                FileVersionInfo.GetVersionInfo(image).ProductName != product) throw new IOException("Unverified installed product image.");
            string uninstaller = NativeInstallationPaths.Final(UninstallPath(record.UninstallCommand), false);
            // The uninstaller must resolve to "Uninstall " plus the executable name in the same
            // folder.
            if (!string.Equals(uninstaller, Path.Combine(requested.FinalPath, "Uninstall " + executable), StringComparison.OrdinalIgnoreCase)) throw new IOException("Unverified uninstall location.");
            VerifyProgramResources(requested.FinalPath);
            return requested;
        }
    }

    /// <summary>
    /// Holds an open process handle for the life of the lease. Holding the handle keeps the PID
    /// from being reused while the lease lives, and the identity captured at open is the reference
    /// for later checks.
    /// </summary>
    internal sealed class NativeProcessLease : IProcessLease, IDisposable
    {
        /// <summary>
        /// Synchronize access is needed for the zero-timeout WaitForSingleObject in HasExited.
        /// Limited query access covers the process times and the image name.
        /// </summary>
        private const uint Synchronize = 0x00100000;
        private const uint SmtoErrorOnExit = 0x0020;
        private readonly SafeProcessHandle handle;
        private readonly ProcessIdentity identity;
        public NativeProcessLease(int pid)
        {
            handle = Win32.OpenProcess(Win32.PROCESS_QUERY_LIMITED_INFORMATION | Synchronize, false, pid);
            try
            {
                if (handle.IsInvalid)
                {
                    // A specific error code from OpenProcess is raised as ProcessAlreadyExited,
                    // and any other failure as IOException. The handle is disposed on every
                    // failure path.
                    if (Marshal.GetLastWin32Error() == 87) throw new ProcessAlreadyExited();
                    throw new IOException("Cannot query process.");
                }
                identity = ReadLive(pid);
            }
            catch { handle.Dispose(); throw; }
        }
        private ProcessIdentity ReadLive(int pid)
        {
            long created, exited, kernel, user;
            // The creation time comes from GetProcessTimes as a 64-bit FILETIME value. Zero or
            // less is treated as unknown.
            if (!Win32.GetProcessTimes(handle, out created, out exited, out kernel, out user) || created <= 0) throw new IOException("Unknown process creation identity.");
            var path = new StringBuilder(32768);
            uint length = (uint)path.Capacity;
            if (!Win32.QueryFullProcessImageName(handle, 0, path, ref length)) throw new IOException("Unknown process image.");
            // The image path goes through Final, so a process running from a linked, cloud or
            // remote path cannot produce an identity.
            return new ProcessIdentity(pid, created, NativeInstallationPaths.Final(path.ToString(), false));
        }
        public bool HasExited
        {
            get
            {
                // A zero-timeout wait only samples the state. A signaled handle means the process
                // ended, and any other result throws.
                uint result = Win32.WaitForSingleObject(handle, 0);
                if (result == Win32.WAIT_OBJECT_0) return true;
                if (result == Win32.WAIT_TIMEOUT) return false;
                throw new IOException("Unknown process state.");
            }
        }
        public ProcessIdentity ReadIdentity()
        {
            long created, exited, kernel, user;
            // The creation time on the handle must equal the stored one. For an exited process the
            // stored identity is returned, because its image can no longer be re-read.
            if (!Win32.GetProcessTimes(handle, out created, out exited, out kernel, out user) || created != identity.CreationTime) throw new IOException("Changed process identity.");
            if (HasExited) return identity;
            ProcessIdentity live = ReadLive(identity.Pid);
            if (!identity.Same(live)) throw new IOException("Changed process image.");
            return identity;
        }
        /// <summary>
        /// Sends WM_CLOSE to every top-level window owned by this PID within the time budget. It
        /// returns true only if nothing failed and the process has exited, or at least one window
        /// was found and enumeration finished.
        /// </summary>
        public bool RequestWindowClose(int remainingMilliseconds)
        {
            bool found = false, failed = false;
            var budget = Stopwatch.StartNew();
            Win32.WindowCallback callback = delegate(IntPtr window, IntPtr parameter)
            {
                try
                {
                    int owner;
                    Win32.GetWindowThreadProcessId(window, out owner);
                    // The owner is read again after the identity check, because the window may be
                    // destroyed or its handle reused by another process in between.
                    if (owner != identity.Pid) return true;
                    if (budget.ElapsedMilliseconds >= remainingMilliseconds) { failed = true; return false; }
                    if (HasExited || !identity.Same(ReadIdentity())) return false;
                    int final;
                    Win32.GetWindowThreadProcessId(window, out final);
                    if (final != identity.Pid) return true;
                    long remaining = remainingMilliseconds - budget.ElapsedMilliseconds;
                    if (remaining <= 0) { failed = true; return false; }
                    found = true;
                    UIntPtr accepted;
                    // Each send waits at most min(200, remaining) ms, for example 120 ms when 120
                    // ms are left and 200 ms when 900 ms are left. A failed send counts only if
                    // the process is still alive.
                    if (Win32.SendMessageTimeout(window, Win32.WM_CLOSE, IntPtr.Zero, IntPtr.Zero, Win32.SMTO_ABORTIFHUNG | SmtoErrorOnExit, (uint)Math.Min(200L, remaining), out accepted) == IntPtr.Zero && !HasExited) failed = true;
                    return !failed;
                }
                catch { failed = true; return false; }
            };
            // A false return from the callback stops EnumWindows, which then returns false.
            // GC.KeepAlive keeps the delegate reachable until the native enumeration has finished
            // calling it.
            bool success = Win32.EnumWindows(callback, IntPtr.Zero);
            GC.KeepAlive(callback);
            return !failed && (HasExited || (success && found));
        }
        public void Dispose() { handle.Dispose(); }
    }

    internal sealed class ProcessAlreadyExited : Exception {}

    /// <summary>
    /// Stands for a process that is already gone: it reports exited, has no identity, and cannot
    /// close windows, so Check drops it at its first HasExited test.
    /// </summary>
    internal sealed class ExitedLease : IProcessLease, IDisposable
    {
        public ProcessIdentity ReadIdentity() { return null; }
        public bool HasExited { get { return true; } }
        public bool RequestWindowClose(int remainingMilliseconds) { return false; }
        public void Dispose() { }
    }
}
