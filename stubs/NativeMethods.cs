// Stand-in for the Windows font table (gdi32 AddFontResource / RemoveFontResource) and user32's
// WM_FONTCHANGE broadcast, compiled off Windows in place of src/NativeMethods.cs. It keeps the set
// of font files unloaded in this process; every other existing file counts as loaded, as the
// registered fonts are on Windows.
using System;
using System.Collections.Generic;
using System.IO;

namespace App.FontData
{
    internal static class NativeMethods
    {
        internal static readonly IntPtr HWND_BROADCAST = new IntPtr(0xffff);
        internal const uint WM_FONTCHANGE = 0x001D;
        internal const uint SMTO_ABORTIFHUNG = 0x0002;

        private static readonly HashSet<string> unloadedFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Loads an existing file; returns the number of fonts added (0 on failure).
        /// </summary>
        internal static int AddFontResource(string lpFileName)
        {
            if (!File.Exists(lpFileName)) return 0;
            unloadedFiles.Remove(Path.GetFullPath(lpFileName));
            return 1;
        }

        /// <summary>
        /// Unloads an existing file that is loaded.
        /// </summary>
        internal static bool RemoveFontResource(string lpFileName)
        {
            return File.Exists(lpFileName) && unloadedFiles.Add(Path.GetFullPath(lpFileName));
        }

        internal static IntPtr SendMessageTimeout(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam, uint fuFlags, uint uTimeout, out IntPtr lpdwResult)
        {
            lpdwResult = IntPtr.Zero;
            return new IntPtr(1);
        }
    }
}
