/*
 * Returns fixed texts: keys taken from FontListKeys for the older font list, literal keys of the
 * kind the reference data JSON uses, a date pattern, and pieces of installer commands.
 */
using App.FontData;

namespace a
{
    /// <summary>
    /// Texts of the installer, the reference data and the older font list.
    /// </summary>
    public static class InstallerStrings
    {
        public static string ki() => "makers";
        public static string kj() => FontListKeys.CollectionName;
        public static string kk() => FontListKeys.FontList;
        public static string kl() => FontListKeys.FullName;
        public static string km() => FontListKeys.PostScriptName;
        public static string kn() => FontListKeys.Type;
        public static string ko() => "array";
        public static string kp() => "names";
        public static string kq() => "label";
        public static string kr() => "value";
        /// <summary>
        /// T and Z are quoted literals, so the output reads as UTC only if the caller formats a UTC
        /// time.
        /// </summary>
        public static string ks() => "yyyy-MM-dd'T'HH:mm:ss'Z'";
        public static string DesktopShortcutOption() => "true";
        public static string SchedulerArgumentPrefix() => "/run /tn ";
        /// <summary>
        /// The &amp; runs the second rd even when the first fails, /s /q removes each tree without
        /// prompting, and the quotes keep paths with spaces whole.
        /// </summary>
        public static string DataCleanupCommand() => "rd /s /q \"" + FontConstants.RoamingAppDataFolder + "\" & rd /s /q \"" + FontConstants.LocalAppDataVendorFolder + "\"";
    }
}
