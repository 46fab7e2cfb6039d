/*
 * Writes a list of font metadata records to one binary file and reads it back. On a little-endian
 * host the file holds a count written most-significant byte first, then one fixed-size block per
 * record. Each block has UTF-16 strings padded or cut to fixed character widths, a 64-bit Modified
 * value and two 32-bit integers. No marker separates fields, so SaveMetaData and LoadMetaData must
 * list the same fields in the same order with the same widths. Both public methods log exceptions
 * instead of throwing them.
 */
using FKModels.Font;
using FKModels.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;

namespace App.FontData
{
    public static class FontMetaDataFile
    {
        public static FontMetaDataStore LoadMetaData()
        {
            // The store starts empty. A missing file gives an empty store, and a failed read gives
            // a store holding the records read before the failure.
            var rlt = new FontMetaDataStore();
            try
            {
                if (File.Exists(FontMetaDataStore.MetaDataFilePath))
                {
                    using (var br = new FileStream(FontMetaDataStore.MetaDataFilePath, FileMode.Open, FileAccess.Read))
                    {
                        // Each record takes 19216 bytes: 9600 characters of strings at 2 bytes
                        // each (19200), 8 bytes for Modified, and 4 bytes each for WeightClass and
                        // Format.
                        int numFont = ReadInt(br);
                        for (int i = 0; i < numFont; i++)
                        {
                            FontMetaData fontMetaData = new FontMetaData();
                            // These widths must match the ones in SaveMetaData field for field; a
                            // single mismatch shifts every later field and record.
                            fontMetaData.FilePath = ReadString(br, 1024);
                            fontMetaData.Modified = ReadLong(br);
                            fontMetaData.FontInfo.FontNameJP = ReadString(br, 1024);
                            fontMetaData.FontInfo.FontNameEN = ReadString(br, 1024);
                            fontMetaData.FontInfo.PSName = ReadString(br, 1024);
                            fontMetaData.FontInfo.Family = ReadString(br, 1024);
                            fontMetaData.FontInfo.Version = ReadString(br, 256);
                            fontMetaData.FontInfo.Copyright = ReadString(br, 1024);
                            fontMetaData.FontInfo.Trademarks = ReadString(br, 512);
                            fontMetaData.FontInfo.Designer = ReadString(br, 512);
                            fontMetaData.FontInfo.Description = ReadString(br, 2048);
                            fontMetaData.FontInfo.ProductKey = ReadString(br, 128);
                            fontMetaData.FontInfo.WeightClass = ReadInt(br);
                            fontMetaData.FontInfo.Format = ReadInt(br);
                            // A record is added only once all its fields are read, so a truncated
                            // file still yields every complete record before the cut.
                            rlt.ListFontMetaData.Add(fontMetaData);

                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // This also catches the EndOfStreamException thrown by the read helpers on a short
                // read; the partly filled store is still returned.
                AppLog.LogError(Process.GetCurrentProcess().ProcessName, MethodBase.GetCurrentMethod().DeclaringType.Name,
                    MethodBase.GetCurrentMethod().Name, exc.Message + exc.StackTrace, 56);
            }
            return rlt;
        }

        public static void SaveMetaData(FontMetaDataStore data)
        {
            try
            {
                // A null store writes nothing and leaves any existing file as it is.
                if (data != null)
                {
                    // The vendor folder is created first because FileStream does not create
                    // missing directories.
                    if (!Directory.Exists(FontConstants.LocalAppDataVendorFolder)) Directory.CreateDirectory(FontConstants.LocalAppDataVendorFolder);
                    // FileMode.Create truncates an existing file. A failure partway therefore
                    // leaves a shortened file, which LoadMetaData reads up to its last complete
                    // record.
                    using (var bw = new FileStream(FontMetaDataStore.MetaDataFilePath, FileMode.Create, FileAccess.Write))
                    {
                        // The count comes first so LoadMetaData knows how many fixed-size records
                        // to read.
                        WriteInt(bw, data.ListFontMetaData.Count);
                        for (int i = 0; i < data.ListFontMetaData.Count; i++)
                        {
                            WriteString(bw, data.ListFontMetaData[i].FilePath, 1024);
                            WriteLong(bw, data.ListFontMetaData[i].Modified);
                            WriteString(bw, data.ListFontMetaData[i].FontInfo.FontNameJP, 1024);
                            WriteString(bw, data.ListFontMetaData[i].FontInfo.FontNameEN, 1024);
                            WriteString(bw, data.ListFontMetaData[i].FontInfo.PSName, 1024);
                            WriteString(bw, data.ListFontMetaData[i].FontInfo.Family, 1024);
                            WriteString(bw, data.ListFontMetaData[i].FontInfo.Version, 256);
                            WriteString(bw, data.ListFontMetaData[i].FontInfo.Copyright, 1024);
                            WriteString(bw, data.ListFontMetaData[i].FontInfo.Trademarks, 512);
                            WriteString(bw, data.ListFontMetaData[i].FontInfo.Designer, 512);
                            WriteString(bw, data.ListFontMetaData[i].FontInfo.Description, 2048);
                            WriteString(bw, data.ListFontMetaData[i].FontInfo.ProductKey, 128);
                            WriteInt(bw, data.ListFontMetaData[i].FontInfo.WeightClass);
                            WriteInt(bw, data.ListFontMetaData[i].FontInfo.Format);
                        }
                        bw.Close();
                    }
                }
            }
            catch (Exception exc)
            {
                AppLog.LogError(Process.GetCurrentProcess().ProcessName, MethodBase.GetCurrentMethod().DeclaringType.Name,
                    MethodBase.GetCurrentMethod().Name, exc.Message + exc.StackTrace, 101);
            }
        }

        private static void WriteInt(FileStream bw, int number)
        {
            // BitConverter gives host byte order. On a little-endian host the reversal stores the
            // most significant byte first, so 1 is written as 00 00 00 01, and ReadInt reverses it
            // back.
            byte[] nByte = BitConverter.GetBytes(number);
            Array.Reverse(nByte);
            bw.Write(nByte, 0, 4);
        }

        private static void WriteLong(FileStream bw, long number)
        {
            // Same layout as WriteInt, spread over eight bytes.
            byte[] nByte = BitConverter.GetBytes(number);
            Array.Reverse(nByte);
            bw.Write(nByte, 0, 8);
        }

        private static void WriteString(FileStream bw, string str, int length)
        {
            try
            {
                // Encoding.Unicode is UTF-16 little-endian, two bytes per code unit. A null value
                // is written as an empty string, which gives an all-zero field.
                byte[] strByteTemp = Encoding.Unicode.GetBytes(str ?? string.Empty);
                // The field is always length*2 bytes. Shorter text is zero-padded, e.g. "AB" with
                // length 4 becomes 41 00 42 00 00 00 00 00. Longer text is cut to its first
                // length*2 bytes.
                byte[] strByte = new byte[length * 2];
                if (strByteTemp.Length < length * 2)
                {
                    Buffer.BlockCopy(strByteTemp, 0, strByte, 0, strByteTemp.Length);
                }
                else
                {
                    Buffer.BlockCopy(strByteTemp, 0, strByte, 0, length * 2);
                }

                bw.Write(strByte, 0, length * 2);
            }
            catch (Exception exc)
            {
                AppLog.LogError(Process.GetCurrentProcess().ProcessName, MethodBase.GetCurrentMethod().DeclaringType.Name,
                    MethodBase.GetCurrentMethod().Name, exc.Message + exc.StackTrace, 157);
            }

        }

        private static int ReadInt(FileStream br)
        {
            Byte[] fileByte = new byte[4];
            // A short read throws EndOfStreamException, which ends LoadMetaData's loop through its
            // catch block.
            if (br.Read(fileByte, 0, 4) < 4) throw new EndOfStreamException();
            // Undoes WriteInt's reversal so the most-significant-first bytes return to host order.
            if (BitConverter.IsLittleEndian)
                Array.Reverse(fileByte);
            return BitConverter.ToInt32(fileByte, 0);
        }

        private static long ReadLong(FileStream br)
        {
            Byte[] fileByte = new byte[8];
            if (br.Read(fileByte, 0, 8) < 8) throw new EndOfStreamException();
            if (BitConverter.IsLittleEndian)
                Array.Reverse(fileByte);
            return BitConverter.ToInt64(fileByte, 0);
        }

        private static string ReadString(FileStream br, int length)
        {
            Byte[] fileByte = new byte[length * 2];
            if (br.Read(fileByte, 0, length * 2) < length * 2) throw new EndOfStreamException();
            // Trimming '\0' from both ends removes the zero padding, so a null or empty value
            // written by WriteString reads back as an empty string.
            return Encoding.Unicode.GetString(fileByte).Trim('\0');
        }
    }
    /// <summary>
    /// Holds the in-memory record list together with the single file location that FontMetaDataFile
    /// reads and writes.
    /// </summary>
    public class FontMetaDataStore
    {
        public static readonly string MetaDataFilePath = Path.Combine(FontConstants.LocalAppDataVendorFolder, FontConstants.ResourceText12);

        public System.Collections.ObjectModel.Collection<FontMetaData> ListFontMetaData { get; }

        public FontMetaDataStore()
        {
            ListFontMetaData = new System.Collections.ObjectModel.Collection<FontMetaData>();
        }
        /// <summary>
        /// A null list keeps the empty collection created by the chained constructor. Otherwise
        /// Collection&lt;T&gt; wraps the given list rather than copying it, so the store and the
        /// caller share the same contents.
        /// </summary>
        public FontMetaDataStore(IList<FontMetaData> listFonts) : this()
        {
            if (listFonts == null) return;
            ListFontMetaData = new System.Collections.ObjectModel.Collection<FontMetaData>(listFonts);
        }
    }
}
