/*
 * Checks the data layer's file formats. These are logging of a failed settings read, the
 * fixed-size metadata cache and how it survives truncation, and JSON reads of missing or broken
 * files. The older font list must reject malformed records, and names, weight and format must be
 * read from TrueType, OpenType and collection files. Test fonts and compressed lists come from
 * TestFonts and TestEnvironment, and temporary files are removed in finally blocks.
 */
using FKModels.Font;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using System.IO;
using Xunit;
using static FKModels.Utils.Defines;

namespace App.FontData.Tests
{
    public class FileFormatTests
    {
        [Fact]
        public void ErrorsReachTheLogFileOnceLog4netIsConfigured()
        {
            using (new TestEnvironment())
            {
                // This is the same appender setup as Program's, so the test sees what the program
                // would write.
                var appender = new FileAppender { File = AppLog.LogFilePath, AppendToFile = true, Layout = new PatternLayout("%date %message%newline") };
                appender.ActivateOptions();
                BasicConfigurator.Configure(appender);
                try
                {
                    Directory.CreateDirectory(FontConstants.RoamingAppDataFolder);
                    // A broken settings file must not make LoadSettings throw; the failure should
                    // only reach the log.
                    File.WriteAllText(FontLocationList.FontLocationListFilePath, "{ broken");
                    new FontSettingsManager(new ValidationInfo(1, 1, 1, 1)).LoadSettings();
                }
                finally
                {
                    // The configuration is reset and the appender closed before the file is read,
                    // so the text is flushed and later tests don't write to this file.
                    log4net.LogManager.GetRepository().ResetConfiguration();
                    appender.Close();
                }

                string log = File.ReadAllText(AppLog.LogFilePath);
                // The entry should start with ResourceText15 followed by the JsonFile.ReadJson
                // tag.
                Assert.Contains(FontConstants.ResourceText15 + " JsonFile.ReadJson(39): ", log);
            }
        }

        [Fact]
        public void CacheRecordsKeepTheirFixedLayout()
        {
            using (new TestEnvironment())
            {
                // The value is larger than an int can hold, so the round trip tests 64-bit
                // storage.
                var font = new FontMetaData("/fonts/a.ttf") { Modified = 1234567890123 };
                font.FontInfo.FontNameJP = "ゴシック";
                // A null field must still save.
                font.FontInfo.Designer = null;
                font.FontInfo.PSName = "CachePS";
                // The text is 3000 characters, and the read-back check expects it cut to its first
                // 2048.
                font.FontInfo.Description = new string('d', 3000);
                font.FontInfo.ProductKey = "key";
                font.FontInfo.WeightClass = 700;
                font.FontInfo.Format = (int)FONTFORMAT.FONTFORMAT_OTF;
                FontMetaDataFile.SaveMetaData(new FontMetaDataStore(new[] { font, new FontMetaData("/fonts/b.ttf") }));
                // Four leading bytes plus 19216 per record give 38436 bytes, the same size
                // whatever the records contain.
                Assert.Equal(4 + 2 * 19216, new FileInfo(FontMetaDataStore.MetaDataFilePath).Length);

                FontMetaData read = FontMetaDataFile.LoadMetaData().ListFontMetaData[0];
                Assert.Equal(("/fonts/a.ttf", 1234567890123, "ゴシック", "CachePS", "key", 700, (int)FONTFORMAT.FONTFORMAT_OTF),
                    (read.FilePath, read.Modified, read.FontInfo.FontNameJP, read.FontInfo.PSName, read.FontInfo.ProductKey, read.FontInfo.WeightClass, read.FontInfo.Format));
                Assert.Equal(new string('d', 2048), read.FontInfo.Description);

                // Cut inside the second record: the first stays whole.
                using (var stream = new FileStream(FontMetaDataStore.MetaDataFilePath, FileMode.Open)) stream.SetLength(4 + 19216 + 100);
                // The file is cut to 19320 bytes, which holds the first record whole and part of
                // the second; the partial record is dropped and the whole one is kept.
                var truncated = FontMetaDataFile.LoadMetaData().ListFontMetaData;
                Assert.Equal(("/fonts/a.ttf", "CachePS"), (Assert.Single(truncated).FilePath, truncated[0].FontInfo.PSName));
            }
        }

        [Fact]
        public void JsonFileGivesDefaultForMissingOrBrokenFiles()
        {
            string path = Path.GetTempFileName();
            // A name without a folder resolves against the current directory.
            string bareName = Path.GetFileName(path);
            try
            {
                File.WriteAllText(path, "{ \"entries\": [ ");
                // Truncated JSON gives null instead of an exception, and a missing file gives null
                // as well.
                Assert.Null(JsonFile.ReadJson<FontLocationList>(path));
                File.Delete(path);
                Assert.Null(JsonFile.ReadJson<FontLocationList>(path));

                // A bare file name is written in the current folder, over the file already there.
                File.WriteAllText(bareName, "{}");
                JsonFile.WriteJson(new FontLocationList(), bareName);
                Assert.NotNull(JsonFile.ReadJson<FontLocationList>(bareName));
            }
            finally
            {
                // File.Delete doesn't throw for a file that is already gone, which matters because
                // path was deleted above.
                File.Delete(path);
                File.Delete(bareName);
            }
        }

        /// <summary>
        /// The records have, in turn, a Type of 6, no PostScriptName, and a Type that isn't a
        /// number. ImportTests reads records of types 1, 2 and 5.
        /// </summary>
        [Theory]
        [InlineData("<dict><key>FullName</key><string>A</string><key>PostScriptName</key><string>A</string><key>Type</key><integer>6</integer></dict>")]
        [InlineData("<dict><key>FullName</key><string>A</string><key>Type</key><integer>1</integer></dict>")]
        [InlineData("<dict><key>FullName</key><string>A</string><key>PostScriptName</key><string>A</string><key>Type</key><integer>x</integer></dict>")]
        public void OlderListWithABadRecordIsRejected(string record)
        {
            string path = Path.GetTempFileName();
            try
            {
                // A single bad record inside an otherwise valid collection makes the whole list
                // load as null.
                string xml = "<plist><array><dict><key>CollectionName</key><string>C</string><key>FontList</key><array>" + record + "</array></dict></array></plist>";
                TestEnvironment.WriteOlderList(path, xml);
                Assert.Null(CompressedFontListReader.LoadFontList(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void FontInfoIsReadFromTrueTypeOpenTypeAndCollections()
        {
            string path = Path.GetTempFileName();
            try
            {
                // The tuples give a name ID, a Windows language ID and the text; the assertions
                // show which field each one fills, with ID 3 becoming the product key.
                File.WriteAllBytes(path, TestFonts.Font(TestFonts.TrueType, 300, 0, (0, 0x409, "Copyright"), (1, 0x409, "Family"), (3, 0x409, "Unique"),
                    (4, 0x411, "日本語名"), (4, 0x409, "English Name"), (5, 0x409, "Version 1.0"), (6, 0x409, "PSName"), (7, 0x409, "Trademark"),
                    (9, 0x409, "Designer"), (10, 0x409, "Description")));
                Assert.Equal(FontConstants.FontInfoStatus.SUCCESS, FontInstaller.ReadFontInfo(path, out var info, out var full));
                Assert.Equal(new[] { "日本語名", "English Name", "PSName", "Family", "Version 1.0", "Copyright", "Trademark", "Designer", "Description", "Unique" },
                    new[] { info.FontNameJP, info.FontNameEN, info.PSName, info.Family, info.Version, info.Copyright, info.Trademarks, info.Designer, info.Description, full.ProductKey });
                Assert.Equal((300, (int)FONTFORMAT.FONTFORMAT_TTF), (info.WeightClass, info.Format));

                // A name in another language stands in for a missing English one.
                File.WriteAllBytes(path, TestFonts.Font(TestFonts.OpenType, 400, 0, (4, 0x407, "Deutsch"), (6, 0x409, "OpenPS")));
                FontInstaller.ReadFontInfo(path, out info, out full);
                // A font with no Japanese name and no ID 3 gives empty strings, and the German
                // full name fills FontNameEN.
                Assert.Equal(("", "Deutsch", "OpenPS", "", (int)FONTFORMAT.FONTFORMAT_OTF), (info.FontNameJP, info.FontNameEN, info.PSName, full.ProductKey, info.Format));

                File.WriteAllBytes(path, TestFonts.Collection(900, (6, 0x409, "FirstOfCollection")));
                FontInstaller.ReadFontInfo(path, out info, out full);
                // A collection is read from its first font and reported as TTC.
                Assert.Equal(("FirstOfCollection", 900, (int)FONTFORMAT.FONTFORMAT_TTC), (info.PSName, info.WeightClass, info.Format));

                File.WriteAllText(path, "StartFontMetrics");
                // A file beginning with this header is recognised but unsupported, and its format
                // is NONE. The five bytes below give FAILED instead.
                Assert.Equal(FontConstants.FontInfoStatus.UNSUPPORTED, FontInstaller.ReadFontInfo(path, out info, out full));
                Assert.Equal((int)FONTFORMAT.FONTFORMAT_NONE, info.Format);

                File.WriteAllBytes(path, new byte[] { 0, 1, 0, 0, 0 });
                Assert.Equal(FontConstants.FontInfoStatus.FAILED, FontInstaller.ReadFontInfo(path, out info, out full));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
