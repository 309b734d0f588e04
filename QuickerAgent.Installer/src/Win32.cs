/*
 * Declares the kernel32 and user32 entry points that the installer uses for final paths and
 * attributes, process handles, times and image names, process snapshots, and window enumeration
 * and messaging. Each import marked SetLastError=true lets callers read the failure code through
 * Marshal.GetLastWin32Error, as the snapshot walk does.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace QuickerAgent.Installer
{
    internal static class Win32
    {
        /// <summary>
        /// The callback returns true to keep EnumWindows going and false to stop it.
        /// </summary>
        internal delegate bool WindowCallback(IntPtr window, IntPtr argument);
        [StructLayout(LayoutKind.Sequential)] internal struct AttributeTag { public uint Attributes; public uint Tag; }
        /// <summary>
        /// Sequential layout with Unicode strings must match the wide-character snapshot entry;
        /// Name is a fixed 260-character buffer, so the Size taken from Marshal.SizeOf includes it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)] internal struct ProcessEntry {
            /// <summary>
            /// UIntPtr keeps Heap pointer-sized, so the layout matches in both 32-bit and 64-bit
            /// processes.
            /// </summary>
            public uint Size, Usage, Pid; public UIntPtr Heap; public uint Module, Threads, Parent; public int Priority; public uint Flags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string Name;
        }
        [DllImport("kernel32.dll", CharSet=CharSet.Unicode, SetLastError=true)] internal static extern SafeFileHandle CreateFile(string name, uint access, uint share, IntPtr security, uint disposition, uint flags, IntPtr template);
        [DllImport("kernel32.dll", CharSet=CharSet.Unicode, SetLastError=true)] internal static extern uint GetFinalPathNameByHandle(SafeFileHandle file, StringBuilder path, uint count, uint flags);
        [DllImport("kernel32.dll", SetLastError=true)] internal static extern bool GetFileInformationByHandleEx(SafeFileHandle file, int kind, out uint flags, uint size);
        /// <summary>
        /// A second binding of GetFileInformationByHandleEx through EntryPoint, typed for an
        /// attribute-and-tag structure, so the same native function can fill either output shape.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint="GetFileInformationByHandleEx", SetLastError=true)] internal static extern bool GetAttributeTag(SafeFileHandle file, int kind, out AttributeTag info, uint size);
        /// <summary>
        /// Returning SafeProcessHandle means the handle is released on dispose or finalization,
        /// even when a caller fails partway through.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError=true)] internal static extern SafeProcessHandle OpenProcess(uint access, bool inherit, int pid);
        [DllImport("kernel32.dll", SetLastError=true)] internal static extern bool GetProcessTimes(SafeProcessHandle process, out long creation, out long exit, out long kernel, out long user);
        [DllImport("kernel32.dll", CharSet=CharSet.Unicode, SetLastError=true)] internal static extern bool QueryFullProcessImageName(SafeProcessHandle process, uint flags, StringBuilder path, ref uint size);
        [DllImport("kernel32.dll", SetLastError=true)] internal static extern uint WaitForSingleObject(SafeProcessHandle process, uint timeout);
        [DllImport("kernel32.dll", SetLastError=true)] internal static extern SafeFileHandle CreateToolhelp32Snapshot(uint flags, uint pid);
        [DllImport("kernel32.dll", CharSet=CharSet.Unicode, SetLastError=true)] internal static extern bool Process32First(SafeFileHandle snapshot, ref ProcessEntry entry);
        [DllImport("kernel32.dll", CharSet=CharSet.Unicode, SetLastError=true)] internal static extern bool Process32Next(SafeFileHandle snapshot, ref ProcessEntry entry);
        [DllImport("user32.dll", SetLastError=true)] internal static extern bool EnumWindows(WindowCallback callback, IntPtr argument);
        /// <summary>
        /// There is no SetLastError here; the returned thread id and the out pid are the only
        /// results.
        /// </summary>
        [DllImport("user32.dll")] internal static extern uint GetWindowThreadProcessId(IntPtr window, out int pid);
        [DllImport("user32.dll", SetLastError=true)] internal static extern IntPtr SendMessageTimeout(IntPtr window, uint message, IntPtr wParam, IntPtr lParam, uint flags, uint timeout, out UIntPtr result);
        /// <summary>
        /// Documented Windows SDK values for the flags, classes and codes passed to and returned by
        /// the imports above. The two information classes are int, as GetFileInformationByHandleEx
        /// takes its kind here.
        /// </summary>
        internal const uint FILE_ATTRIBUTE_DIRECTORY = 0x10, FILE_ATTRIBUTE_REPARSE_POINT = 0x400, FILE_ATTRIBUTE_OFFLINE = 0x1000, FILE_ATTRIBUTE_RECALL_ON_OPEN = 0x40000, FILE_ATTRIBUTE_RECALL_ON_DATA_ACCESS = 0x400000;
        internal const uint FILE_READ_ATTRIBUTES = 0x80, FILE_SHARE_READ = 0x1, FILE_SHARE_WRITE = 0x2, FILE_SHARE_DELETE = 0x4, OPEN_EXISTING = 3, FILE_FLAG_OPEN_REPARSE_POINT = 0x00200000, FILE_FLAG_BACKUP_SEMANTICS = 0x02000000;
        internal const int FileAttributeTagInfo = 9, FileCaseSensitiveInfo = 23;
        internal const uint FILE_CS_FLAG_CASE_SENSITIVE_DIR = 0x1;
        internal const uint PROCESS_QUERY_LIMITED_INFORMATION = 0x1000, WAIT_OBJECT_0 = 0, WAIT_TIMEOUT = 0x102, WM_CLOSE = 0x0010, SMTO_ABORTIFHUNG = 0x2;
    }
}
