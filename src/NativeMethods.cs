/*
 * Declares the gdi32 calls that add a font file to the session's font table or remove it, and the
 * user32 call that tells windows the fonts changed.
 */
using System;
using System.Runtime.InteropServices;

namespace App.FontData
{
    /// <summary>
    /// The Windows font table (gdi32) and the font change broadcast (user32).
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// A message sent to this handle reaches every top-level window, and SMTO_ABORTIFHUNG keeps
        /// SendMessageTimeout from waiting on a hung one.
        /// </summary>
        internal static readonly IntPtr HWND_BROADCAST = new IntPtr(0xffff);
        internal const uint WM_FONTCHANGE = 0x001D;
        internal const uint SMTO_ABORTIFHUNG = 0x0002;

        /// <summary>
        /// Returns the number of fonts added, zero on failure; SetLastError lets
        /// Marshal.GetLastWin32Error give the cause.
        /// </summary>
        [DllImport("gdi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int AddFontResource(string lpFileName);

        [DllImport("gdi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool RemoveFontResource(string lpFileName);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr SendMessageTimeout(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam, uint fuFlags, uint uTimeout, out IntPtr lpdwResult);
    }
}
