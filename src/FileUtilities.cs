using IWshRuntimeLibrary;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace App.FontData
{
    public static class FileUtilities
    {
        /// <summary>
        /// The number of text elements, so a character made of several chars counts once.
        /// </summary>
        public static int CountTextElements(string text)
        {
            return new StringInfo(text).LengthInTextElements;
        }

        /// <summary>
        /// True when the file exists and opens for reading.
        /// </summary>
        public static bool IsFileAccessible(string filePath)
        {
            try
            {
                using (File.OpenRead(filePath))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes a shortcut through the Windows Script Host, making its folder first when missing.
        /// Arguments and icon are set only when given.
        /// </summary>
        public static void CreateShortcut(string shortcutPath, string targetPath, string description, string workingDirectory, string arguments, string iconLocation)
        {
            string folder = Path.GetDirectoryName(shortcutPath);
            if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            var shell = new WshShell();
            var shortcut = (IWshShortcut)shell.CreateShortcut(shortcutPath);
            shortcut.TargetPath = targetPath;
            shortcut.Description = description;
            shortcut.WorkingDirectory = workingDirectory;
            if (arguments != null) shortcut.Arguments = arguments;
            if (iconLocation != null) shortcut.IconLocation = iconLocation;
            shortcut.Save();
        }

        /// <summary>
        /// Starts the command interpreter on the command, hidden, and does not wait for it.
        /// </summary>
        public static void LaunchHidden(string command)
        {
            var startInfo = new ProcessStartInfo(Environment.GetEnvironmentVariable("ComSpec") ?? "cmd.exe", "/c " + command)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            };
            Process.Start(startInfo);
        }
    }
}
