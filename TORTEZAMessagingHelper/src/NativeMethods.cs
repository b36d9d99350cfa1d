/*
 * Declares the shell32 SHGetFileInfo call and the SHFILEINFO record it fills, so managed code can
 * ask the Windows shell about a file.
 */
using System;
using System.Runtime.InteropServices;

namespace TORTEZA.MessagingHelper
{
    /// <summary>
    /// Windows shell calls. Where shell32 is absent (Mono on Linux) a call throws DllNotFoundException.
    /// </summary>
    internal static class NativeMethods
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            /// <summary>
            /// The 260- and 80-character buffers and the field order must match the native struct;
            /// otherwise each later field is read from the wrong place.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        internal static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);
    }
}
