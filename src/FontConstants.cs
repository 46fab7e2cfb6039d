using System;
using System.Collections.Generic;
using System.IO;

namespace App.FontData
{
    /// <summary>
    /// Folders, registry keys, file names and texts of the program.
    /// </summary>
    public static class FontConstants
    {
        private const string VendorName = "AppVendor";
        private const string ProductName = "FontManager";

        public static readonly string ProgramFilesAppFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), VendorName, ProductName);
        public static readonly string LocalAppDataVendorFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), VendorName);
        public static readonly string RoamingAppDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), VendorName, ProductName);
        public static readonly string CommonAppDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), VendorName, ProductName);
        public static readonly string WindowsFontsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
        // Windows keeps the fonts that a user installs for himself alone here.
        public static readonly string LocalAppDataFontFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft", "Windows", "Fonts");

        // Registry keys listing the installed font files, read under HKLM and under HKCU.
        public const string FontsRegistryKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts";
        public const string Type1FontsRegistryKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Type 1 Installer\Type 1 Fonts";

        /// <summary>
        /// Fragments of the unique font identifier that mark the product's own fonts.
        /// </summary>
        public static readonly List<string> ProductKeyFragments = new List<string> { VendorName + ":" };

        public const string ResourceText01 = "reference-data";
        public const string ResourceText02 = ".json";
        public const string ResourceText03 = ".zip";
        public const string ResourceText04 = "standard-fonts.json";
        public const string ResourceText05 = "font-library";
        public const string ResourceText06 = "mp-search";
        public const string ResourceText07 = "mp-font-data";
        public const string ResourceText08 = "font-list.json";
        public const string ResourceText09 = "disabled-fonts.json";
        public const string ResourceText10 = "duplicate-selections.json";
        public const string ResourceText11 = "settings.json";
        public const string ResourceText12 = "metadata.cache";
        public const string ResourceText13 = "app.log";
        public const string ResourceText14 = "{0} {1} {2}.{3}({4}): {5}";
        public const string ResourceText15 = "ERROR";
        public const string ResourceText16 = "DEBUG";
        public const string ResourceText17 = ProductName + ".exe";
        public const string ResourceText18 = ProductName + "Agent.exe";
        public const string ResourceText19 = "schtasks.exe";
        public const string ResourceText20 = "Uninstall.exe";
        public const string ResourceText21 = "desktop";
        public const string ResourceText22 = "version";
        public const string ResourceText23 = ProductName + ".lnk";
        public const string ResourceText24 = ProductName + " Agent.lnk";
        public const string ResourceText25 = ProductName + " Task.lnk";
        public const string ResourceText26 = "Uninstall " + ProductName + ".lnk";
        public const string ResourceText27 = ProductName;
        public const string ResourceText28 = "Starts the " + ProductName + " agent at logon";
        public const string ResourceText29 = "Runs the " + ProductName + " scheduled task";
        public const string ResourceText30 = "Removes " + ProductName;
        public const string ResourceText31 = "Delete the saved " + ProductName + " data too?";

        public enum ResourceKind
        {
            SUCCESS,
            FAILED,
            UNKNOWN,
            NOT_INSTALLED
        }

        /// <summary>
        /// Result of validating a font list before import.
        /// </summary>
        public enum FontCategory
        {
            Passed,
            NoData,
            NoMatchedFontFound,
            AllNameIsInvalid,
            ExceedMaxNumGroup,
            ExceedMaxNumCollection,
            ExceedMaxNumFonts
        }

        /// <summary>
        /// How a font list names its fonts: COOP records carry family and PSName, LOCAL records
        /// (the older list) PSName alone.
        /// </summary>
        public enum BinaryChoice
        {
            FONTNAMETYPE_COOP,
            FONTNAMETYPE_LOCAL
        }

        /// <summary>
        /// SUCCESS: an sfnt font was read. UNSUPPORTED: the file opened but is no sfnt font.
        /// FAILED: the file could not be read.
        /// </summary>
        public enum FontInfoStatus
        {
            SUCCESS,
            UNSUPPORTED,
            FAILED
        }
    }
}
