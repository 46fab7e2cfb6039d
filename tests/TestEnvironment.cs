/*
 * Test scaffolding that isolates each test from the machine's real program state. TestEnvironment
 * saves and deletes the program's data files when it is built, lets a test register font files in
 * a fonts folder and the registry, and on Dispose first undoes the registrations, then restores or
 * deletes the saved files, then removes folders that were absent at the start. Static helpers
 * write reference tables and older font lists in the formats the program reads. TestFonts
 * assembles tiny big-endian sfnt byte arrays with chosen names and weights. Parallel test runs are
 * disabled for the assembly because the tests share files, registry keys and the process working
 * directory.
 */
using App.FontData;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace App.FontData.Tests
{
    /// <summary>
    /// Sets the program's saved files aside for one test, registers the test's font files as
    /// Windows lists them, and puts everything back as it was.
    /// </summary>
    public sealed class TestEnvironment : IDisposable
    {
        /// <summary>
        /// The file name matches the second Shortcuts entry in InstallerTests, but the file sits on
        /// the real desktop, so it is also listed in SavedFiles.
        /// </summary>
        public static readonly string DesktopShortcut = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), FontConstants.ResourceText23);

        /// <summary>
        /// Entries with ResourceText03 appended carry the same suffix that WriteZippedJson gives
        /// its archive.
        /// </summary>
        private static readonly string[] SavedFiles =
        {
            FontMetaDataStore.MetaDataFilePath, FontListDocument.DefaultFilePath, FontLocationList.FontLocationListFilePath,
            SelectedFontList.SelectedFontListFilePath, AppSettings.SettingsFilePath, AppLog.LogFilePath, FontNameList.FontNameListFilePath,
            MPFontDataList.MPFontDataFilePath + FontConstants.ResourceText03, MPSearchData.DefaultFilePath + FontConstants.ResourceText03,
            FontLibraryList.FontLibraryListFilePath + FontConstants.ResourceText03, DesktopShortcut
        };

        private static readonly string[] Folders =
        {
            Path.GetDirectoryName(FontConstants.RoamingAppDataFolder), FontConstants.LocalAppDataVendorFolder, Path.GetDirectoryName(FontConstants.CommonAppDataFolder),
            FontConstants.WindowsFontsFolder, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft"),
            Path.GetDirectoryName(DesktopShortcut)
        };

        private readonly Dictionary<string, byte[]> saved = new Dictionary<string, byte[]>();
        private readonly List<Action> cleanups = new List<Action>();
        /// <summary>
        /// Field initializers run before the constructor body, so this records which folders were
        /// missing before the test touched anything.
        /// </summary>
        private readonly string[] newFolders = Folders.Where(folder => !Directory.Exists(folder)).ToArray();

        public TestEnvironment()
        {
            foreach (string file in SavedFiles)
            {
                // A null entry marks a file that did not exist, and Dispose deletes it again
                // rather than restoring it.
                saved[file] = File.Exists(file) ? File.ReadAllBytes(file) : null;
                File.Delete(file);
            }
        }

        /// <summary>
        /// Writes the font into the Windows fonts folder and lists its file name under HKLM, or
        /// with user into the per-user folder, listing its full path under HKCU.
        /// </summary>
        public string Register(string fileName, byte[] data, bool user = false)
        {
            string folder = user ? FontConstants.LocalAppDataFontFolder : FontConstants.WindowsFontsFolder;
            string path = Path.Combine(folder, fileName);
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(path, data);
            RegistryKey root = user ? Registry.CurrentUser : Registry.LocalMachine;
            // This is checked before CreateSubKey can create the key, so the cleanup knows whether
            // to remove the whole key or only its value.
            bool newKey = root.OpenSubKey(FontConstants.FontsRegistryKey) == null;
            // The fixed prefix keeps test values apart from real entries; registering the same
            // file name twice under one root overwrites the value.
            string valueName = "app-fontdata-test " + fileName;
            using (RegistryKey key = root.CreateSubKey(FontConstants.FontsRegistryKey))
            {
                key.SetValue(valueName, user ? path : fileName);
            }
            cleanups.Add(() =>
            {
                // The key is opened writable because deleting a value needs write access.
                using (RegistryKey key = root.OpenSubKey(FontConstants.FontsRegistryKey, true))
                {
                    // Passing false means no exception is thrown when the value is already gone.
                    key.DeleteValue(valueName, false);
                }
                if (newKey) root.DeleteSubKeyTree(FontConstants.FontsRegistryKey, false);
                File.Delete(path);
            });
            return path;
        }

        /// <summary>
        /// A reference table as the program ships it: base name + ".json" zipped with the password.
        /// </summary>
        public static void WriteZippedJson(string basePath, string json)
        {
            using (var zip = new Ionic.Zip.ZipFile())
            {
                // The password is set before AddEntry so that the entry is written encrypted.
                zip.Password = FontConstants.ResourceText01;
                // Only the file name part is used, so a basePath such as C:\x\Data yields an entry
                // named Data followed by ResourceText02.
                zip.AddEntry(Path.GetFileName(basePath) + FontConstants.ResourceText02, json);
                zip.Save(basePath + FontConstants.ResourceText03);
            }
        }

        /// <summary>
        /// An older font list: the XML, gzip-compressed.
        /// </summary>
        public static void WriteOlderList(string path, string xml)
        {
            // Disposing the GZipStream flushes the compressed tail and closes the file stream it
            // wraps.
            using (var gzip = new GZipStream(File.Create(path), CompressionMode.Compress))
            {
                // GetBytes adds no byte order mark, so the XML is stored as bare UTF-8.
                byte[] bytes = Encoding.UTF8.GetBytes(xml);
                gzip.Write(bytes, 0, bytes.Length);
            }
        }

        public void Dispose()
        {
            // Cleanups run newest first, so the registration that created a key removes it only
            // after later values under it are gone.
            foreach (Action cleanup in Enumerable.Reverse(cleanups)) cleanup();
            foreach (var file in saved)
            {
                if (file.Value == null) File.Delete(file.Key);
                else File.WriteAllBytes(file.Key, file.Value);
            }
            // Where(Directory.Exists) skips folders that are already gone, since Directory.Delete
            // throws on a missing folder.
            foreach (string folder in newFolders.Where(Directory.Exists)) Directory.Delete(folder, true);
        }
    }

    /// <summary>
    /// Minimal sfnt fonts: a table directory with a name table (Windows platform) and an OS/2 table
    /// holding the weight class.
    /// </summary>
    public static class TestFonts
    {
        public const uint TrueType = 0x00010000, OpenType = 0x4F54544F;

        public static byte[] Simple(string psName, string fullName, string family = null, string uniqueId = "")
        {
            // Writes name records with ids 1, 3, 4 and 6 in one language, at weight 400 and offset
            // 0, because the font stands alone.
            return Font(TrueType, 400, 0, (1, 0x409, family ?? fullName), (3, 0x409, uniqueId), (4, 0x409, fullName), (6, 0x409, psName));
        }

        /// <summary>
        /// A collection of one font: the 'ttcf' header, then the font, whose table offsets count from
        /// the start of the file.
        /// </summary>
        public static byte[] Collection(int weight, params (int id, int language, string text)[] names)
        {
            // Four 32-bit fields: the tag, the version, a font count of 1, and the offset of the
            // font, which is 16, the header's own length.
            var header = Bytes(0x74746366, 0x00010000, 1, 16);
            return header.Concat(Font(TrueType, weight, header.Length, names)).ToArray();
        }

        public static byte[] Font(uint tag, int weight, int fileOffset, params (int id, int language, string text)[] names)
        {
            var strings = new List<byte>();
            // The name table header holds format 0, the record count, and the string storage
            // offset, which is 6 + 12 × count; four names give 54.
            var name = new List<byte>(Bytes16(0, names.Length, 6 + 12 * names.Length));
            foreach (var entry in names)
            {
                byte[] text = Encoding.BigEndianUnicode.GetBytes(entry.text);
                // Each record holds platform 3, encoding 1, the language, the name id, the byte
                // length, and the running offset into the string storage.
                name.AddRange(Bytes16(3, 1, entry.language, entry.id, text.Length, strings.Count));
                strings.AddRange(text);
            }
            name.AddRange(strings);
            // Four 16-bit fields, with the weight third; the other three are fixed.
            byte[] os2 = Bytes16(0, 500, weight, 5);
            // A 12-byte directory header plus two 16-byte table records come before the name
            // table, which puts it at 44 for a standalone font and at 60 inside Collection.
            int nameOffset = fileOffset + 12 + 2 * 16;
            var font = new List<byte>(Bytes(tag));
            // The table count is 2, and the remaining search fields are left at zero.
            font.AddRange(Bytes16(2, 0, 0, 0));
            font.AddRange(Bytes(0x6E616D65, 0, (uint)nameOffset, (uint)name.Count));
            // Checksums are zero, and the OS/2 table follows the name table directly with no
            // padding.
            font.AddRange(Bytes(0x4F532F32, 0, (uint)(nameOffset + name.Count), (uint)os2.Length));
            font.AddRange(name);
            font.AddRange(os2);
            return font.ToArray();
        }

        private static byte[] Bytes(params uint[] values)
        {
            // Each value is written most significant byte first.
            return values.SelectMany(v => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }).ToArray();
        }

        private static byte[] Bytes16(params int[] values)
        {
            // Only the low 16 bits are kept, high byte first; 400 becomes 0x01, 0x90.
            return values.SelectMany(v => new[] { (byte)(v >> 8), (byte)v }).ToArray();
        }
    }
}
