using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using static FKModels.Utils.Defines;

namespace App.FontData
{
    /// <summary>
    /// Reads the names of a font file, and loads and unloads font files in the Windows font table.
    /// </summary>
    public static class FontInstaller
    {
        /// <summary>
        /// The names of a font file, its OS/2 weight class and its format (FONTFORMAT as int).
        /// </summary>
        public struct FontInfo
        {
            public string FontNameJP;
            public string FontNameEN;
            public string PSName;
            public string Family;
            public string Version;
            public string Copyright;
            public string Trademarks;
            public string Designer;
            public string Description;
            public int WeightClass;
            public int Format;
        }

        /// <summary>
        /// ProductKey is the unique font identifier (name ID 3).
        /// </summary>
        public struct SoldetroFontInfo
        {
            public string ProductKey;
        }

        private const uint TagTrueType = 0x00010000;
        private const uint TagTrue = 0x74727565;   // 'true'
        private const uint TagOpenType = 0x4F54544F; // 'OTTO'
        private const uint TagCollection = 0x74746366; // 'ttcf'
        private const uint TagName = 0x6E616D65;   // 'name'
        private const uint TagOS2 = 0x4F532F32;    // 'OS/2'
        private const int LanguageJapanese = 0x0411;
        private const int LanguageEnglish = 0x0409;

        /// <summary>
        /// Reads the names from the name table (Windows platform) and the weight class from OS/2;
        /// of a collection, its first font. A file that is no sfnt font gives UNSUPPORTED with format
        /// NONE, a file that can't be read FAILED. Names the file lacks are empty strings.
        /// </summary>
        public static FontConstants.FontInfoStatus ReadFontInfo(string filePath, out FontInfo fontInfo, out SoldetroFontInfo fullInfo)
        {
            fontInfo = new FontInfo { FontNameJP = "", FontNameEN = "", PSName = "", Family = "", Version = "", Copyright = "", Trademarks = "", Designer = "", Description = "" };
            fullInfo = new SoldetroFontInfo { ProductKey = "" };
            try
            {
                using (var reader = new BinaryReader(File.OpenRead(filePath)))
                {
                    long fontOffset = 0;
                    uint tag = ReadUInt32(reader);
                    switch (tag)
                    {
                        case TagTrueType:
                        case TagTrue:
                            fontInfo.Format = (int)FONTFORMAT.FONTFORMAT_TTF;
                            break;
                        case TagOpenType:
                            fontInfo.Format = (int)FONTFORMAT.FONTFORMAT_OTF;
                            break;
                        case TagCollection:
                            fontInfo.Format = (int)FONTFORMAT.FONTFORMAT_TTC;
                            // Header: tag, version, number of fonts, then the offset of each font.
                            reader.BaseStream.Position = 12;
                            fontOffset = ReadUInt32(reader);
                            break;
                        default:
                            fontInfo.Format = (int)FONTFORMAT.FONTFORMAT_NONE;
                            return FontConstants.FontInfoStatus.UNSUPPORTED;
                    }
                    reader.BaseStream.Position = fontOffset + 4;
                    int numTables = ReadUInt16(reader);
                    reader.BaseStream.Position = fontOffset + 12;
                    long nameOffset = -1, os2Offset = -1;
                    for (int i = 0; i < numTables; i++)
                    {
                        uint tableTag = ReadUInt32(reader);
                        ReadUInt32(reader);
                        uint offset = ReadUInt32(reader);
                        ReadUInt32(reader);
                        if (tableTag == TagName) nameOffset = offset;
                        else if (tableTag == TagOS2) os2Offset = offset;
                    }
                    if (os2Offset >= 0)
                    {
                        reader.BaseStream.Position = os2Offset + 4;
                        fontInfo.WeightClass = ReadUInt16(reader);
                    }
                    if (nameOffset >= 0)
                    {
                        var names = ReadNames(reader, nameOffset);
                        fontInfo.FontNameJP = GetName(names, 4, true);
                        fontInfo.FontNameEN = GetName(names, 4, false);
                        fontInfo.PSName = GetName(names, 6, false);
                        fontInfo.Family = GetName(names, 1, false);
                        fontInfo.Version = GetName(names, 5, false);
                        fontInfo.Copyright = GetName(names, 0, false);
                        fontInfo.Trademarks = GetName(names, 7, false);
                        fontInfo.Designer = GetName(names, 9, false);
                        fontInfo.Description = GetName(names, 10, false);
                        fullInfo.ProductKey = GetName(names, 3, false);
                    }
                }
                return FontConstants.FontInfoStatus.SUCCESS;
            }
            catch (Exception e)
            {
                AppLog.LogError(Process.GetCurrentProcess().ProcessName, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, e.Message + e.StackTrace, 126);
            }
            return FontConstants.FontInfoStatus.FAILED;
        }

        /// <summary>
        /// The Windows-platform (3) names, UTF-16 big-endian, as (name ID, language, text) in file
        /// order.
        /// </summary>
        private static List<Tuple<int, int, string>> ReadNames(BinaryReader reader, long tableOffset)
        {
            var names = new List<Tuple<int, int, string>>();
            reader.BaseStream.Position = tableOffset + 2;
            int count = ReadUInt16(reader);
            int stringOffset = ReadUInt16(reader);
            for (int i = 0; i < count; i++)
            {
                reader.BaseStream.Position = tableOffset + 6 + i * 12;
                int platformId = ReadUInt16(reader);
                ReadUInt16(reader);
                int languageId = ReadUInt16(reader);
                int nameId = ReadUInt16(reader);
                int length = ReadUInt16(reader);
                int offset = ReadUInt16(reader);
                if (platformId != 3) continue;
                reader.BaseStream.Position = tableOffset + stringOffset + offset;
                names.Add(Tuple.Create(nameId, languageId, Encoding.BigEndianUnicode.GetString(reader.ReadBytes(length))));
            }
            return names;
        }

        /// <summary>
        /// The Japanese name, or the English one, else the first name in another language.
        /// </summary>
        private static string GetName(List<Tuple<int, int, string>> names, int nameId, bool japanese)
        {
            var name = names.Find(n => n.Item1 == nameId && n.Item2 == (japanese ? LanguageJapanese : LanguageEnglish))
                ?? (japanese ? null : names.Find(n => n.Item1 == nameId && n.Item2 != LanguageJapanese));
            return name?.Item3 ?? string.Empty;
        }

        private static uint ReadUInt32(BinaryReader reader)
        {
            byte[] b = reader.ReadBytes(4);
            if (b.Length < 4) throw new EndOfStreamException();
            return (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
        }

        private static int ReadUInt16(BinaryReader reader)
        {
            byte[] b = reader.ReadBytes(2);
            if (b.Length < 2) throw new EndOfStreamException();
            return b[0] << 8 | b[1];
        }

        /// <summary>
        /// Loads the font file into the Windows font table.
        /// </summary>
        public static bool InstallFont(string filePath)
        {
            return NativeMethods.AddFontResource(filePath) > 0;
        }

        /// <summary>
        /// Unloads the font file from the Windows font table. It succeeds when the file is out of
        /// the table afterwards, a file that was not loaded included; a missing file fails.
        /// </summary>
        public static bool UninstallFont(string filePath)
        {
            return NativeMethods.RemoveFontResource(filePath) || File.Exists(filePath);
        }

        /// <summary>
        /// Tells every top-level window that the fonts changed.
        /// </summary>
        public static void NotifyFontChange()
        {
            NativeMethods.SendMessageTimeout(NativeMethods.HWND_BROADCAST, NativeMethods.WM_FONTCHANGE, IntPtr.Zero, IntPtr.Zero, NativeMethods.SMTO_ABORTIFHUNG, 1000, out _);
        }
    }
}
