/*
 * Checks the font catalog from registered font files onward. Each test registers files in its own
 * TestEnvironment, and SyncedFonts loads the metadata cache, syncs it with the files and returns
 * the fonts. The assertions cover grouping copies into duplicates, reading the cache back, labels
 * and kinds from reference data, switching fonts off and on, and restoring saved states after a
 * fresh sync.
 */
using FKModels.Font;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using static FKModels.Utils.Defines;

namespace App.FontData.Tests
{
    public class CatalogTests
    {
        /// <summary>
        /// Keeps every progress value in order, so a test can compare the whole sequence.
        /// </summary>
        private class Recorder : IProgress<double>
        {
            public readonly List<double> Reports = new List<double>();
            public void Report(double value) => Reports.Add(value);
        }

        private static List<BaseFont> SyncedFonts(out FontCatalog catalog)
        {
            catalog = new FontCatalog();
            catalog.LoadFontMetaData();
            catalog.SyncFontFiles();
            return catalog.GetBaseFonts();
        }

        private static T Find<T>(List<BaseFont> fonts, string psName) where T : BaseFont
        {
            // Single fails if zero fonts or more than one share the name, so two copies must
            // appear as one DuplicateFont; IsType also requires that exact type.
            return Assert.IsType<T>(fonts.Single(f => f.PSName == psName));
        }

        [Fact]
        public void RegisteredFontsAreCachedAndReadBackByANewCatalog()
        {
            using (var env = new TestEnvironment())
            {
                // These same bytes are registered as a system copy and as a user copy to make a
                // duplicate. This is the only font given a unique id, and the last assertion
                // expects a product font to be found.
                byte[] duplicate = TestFonts.Simple("CatalogDup", "Catalog Dup", uniqueId: "AppVendor: CatalogDup");
                env.Register("catalog-a.ttf", TestFonts.Simple("CatalogA", "Catalog A Regular", "Catalog A"));
                env.Register("catalog-dup.ttf", duplicate);
                string userCopy = env.Register("catalog-dup.ttf", duplicate, user: true);
                // A six-byte .fon file that can't be read as a font; it should appear among the
                // unknown-format paths and not among the fonts.
                string notFont = env.Register("catalog-old.fon", new byte[] { (byte)'M', (byte)'Z', 0, 0, 0, 0 });
                // The first catalog syncs and writes the cache and is then thrown away.
                SyncedFonts(out _);

                // The new catalog loads the metadata without syncing, so everything asserted below
                // comes from the cache written above.
                var catalog = new FontCatalog();
                catalog.LoadFontMetaData();
                List<BaseFont> fonts = catalog.GetBaseFonts();

                SingleFont single = Find<SingleFont>(fonts, "CatalogA");
                // With no reference data loaded, the font counts as ADDED; the third argument of
                // Simple became the family.
                Assert.Equal(("Catalog A", "Catalog A Regular", FONT_KIND.ADDED), (single.Family, single.FullName, single.Kind));
                Assert.Equal(Path.Combine(FontConstants.WindowsFontsFolder, "catalog-a.ttf"), single.FilePath);
                DuplicateFont dup = Find<DuplicateFont>(fonts, "CatalogDup");
                Assert.Contains(userCopy, dup.Fonts.Select(f => f.FilePath));
                // One copy is a system font and one a user font; ordering the flags makes the
                // check independent of copy order.
                Assert.Equal(new[] { false, true }, dup.Fonts.Select(f => f.MetaData.IsUserFont).OrderBy(u => u));
                Assert.Contains(notFont, catalog.GetUnknownFormatFilePaths());
                // Duplicates give a null path here, so only single fonts are compared with the
                // unreadable file.
                Assert.DoesNotContain(fonts, f => (f as SingleFont)?.FilePath == notFont);
                Assert.True(catalog.HasProductKeyMatch());
            }
        }

        [Fact]
        public void ReferenceDataGivesMakerLabelAndStandardKind()
        {
            using (var env = new TestEnvironment())
            {
                env.Register("reference-a.ttf", TestFonts.Simple("ReferenceA", "Reference A"));
                env.Register("reference-b.ttf", TestFonts.Simple("ReferenceB", "Reference B"));
                Directory.CreateDirectory(FontConstants.CommonAppDataFolder);
                // The entry is in upper case while the file is "reference-a.ttf", yet ReferenceA
                // comes out NORMAL, so this list matches file names regardless of case.
                File.WriteAllText(FontNameList.FontNameListFilePath, "{\"entries\":[\"REFERENCE-A.TTF\"]}");
                // ReferenceB's makers value 7 is looked up under "makers" in the search data and
                // becomes "Maker Seven". The "other" entry before it shows that the lookup goes by
                // key, not by position.
                TestEnvironment.WriteZippedJson(MPFontDataList.MPFontDataFilePath, "{\"mp-fontdata\":[{\"ps_name\":\"ReferenceB\",\"makers\":7}]}");
                TestEnvironment.WriteZippedJson(MPSearchData.DefaultFilePath, "{\"mp-search-entries\":[{\"value\":\"other\"},{\"value\":\"makers\"}],"
                    + "\"names\":{\"other\":[],\"makers\":[{\"label\":\"Maker Six\",\"value\":\"6\"},{\"label\":\"Maker Seven\",\"value\":\"7\"}]}}");
                TestEnvironment.WriteZippedJson(FontLibraryList.FontLibraryListFilePath, "{\"font-library-entries\":[]}");
                // The fonts are taken before the reference data is loaded, and the assertions read
                // the same objects, so UpdateAllTableFileInfo changes the existing fonts in place.
                List<BaseFont> fonts = SyncedFonts(out FontCatalog catalog);
                // A file left from an earlier extraction gives way to the archive's content.
                File.WriteAllText(MPFontDataList.MPFontDataFilePath + FontConstants.ResourceText02, "{\"mp-fontdata\":[{\"ps_name\":\"ReferenceB\",\"makers\":6}]}");

                // The leftover file says makers 6, which would give "Maker Six"; getting "Maker
                // Seven" shows that the archive wins.
                Assert.True(catalog.LoadReferenceData());
                catalog.UpdateAllTableFileInfo();

                Assert.Equal(FONT_KIND.NORMAL, Find<SingleFont>(fonts, "ReferenceA").Kind);
                SingleFont b = Find<SingleFont>(fonts, "ReferenceB");
                Assert.Equal((FONT_KIND.ADDED, "Maker Seven"), (b.Kind, b.MetaData.MPTableInfo.LabelMakers));
                // No extracted copy of the search data is left beside its archive after loading.
                Assert.False(File.Exists(MPSearchData.DefaultFilePath + FontConstants.ResourceText02));
            }
        }

        [Fact]
        public void FontsAreSwitchedOffAndOn()
        {
            using (var env = new TestEnvironment())
            {
                env.Register("switch-a.ttf", TestFonts.Simple("SwitchA", "Switch A"));
                env.Register("switch-c.ttf", TestFonts.Simple("SwitchC", "Switch C"));
                env.Register("switch-dup.ttf", TestFonts.Simple("SwitchDup", "Switch Dup"));
                env.Register("switch-dup.ttf", TestFonts.Simple("SwitchDup", "Switch Dup"), user: true);
                List<BaseFont> fonts = SyncedFonts(out _);
                SingleFont a = Find<SingleFont>(fonts, "SwitchA"), c = Find<SingleFont>(fonts, "SwitchC");
                DuplicateFont dup = Find<DuplicateFont>(fonts, "SwitchDup");
                var progress = new Recorder();

                Assert.Equal(FontConstants.ResourceKind.SUCCESS, FontCatalog.ApplyFontActivation(progress, a, false, true));
                Assert.False(a.IsActive);
                // A single font reports 0 before the change and 100 after it.
                Assert.Equal(new double[] { 0, 100 }, progress.Reports);

                // As the program starts, the unselected copy of the duplicate is unloaded first.
                var settings = new FontSettingsManager(new ValidationInfo(50, 10, 10, 10));
                settings.LoadSettings();
                settings.ApplyCurrentSettings(fonts);
                // Switching the duplicate off leaves no copy active, and switching it on activates
                // the selected copy.
                Assert.Equal(FontConstants.ResourceKind.SUCCESS, FontCatalog.ApplyFontActivation(null, dup, false, true));
                Assert.False(dup.IsActive || dup.Fonts.Any(f => f.IsActive));
                Assert.Equal(FontConstants.ResourceKind.SUCCESS, FontCatalog.ApplyFontActivation(null, dup, true, true));
                Assert.True(dup.IsActive && dup.SelectedFont.IsActive);

                progress.Reports.Clear();
                // C was never switched off, yet the result is 2, so the count includes fonts that
                // were already on. Progress is reported once per font, 50 after the first of two
                // and 100 after the second, with no leading 0.
                Assert.Equal(2, FontCatalog.ApplyFontActivationToAll(progress, new List<BaseFont> { a, c }, true));
                Assert.Equal(new double[] { 50, 100 }, progress.Reports);
                Assert.True(a.IsActive && c.IsActive);

                var disabled = new FontLocationList();
                disabled.Fonts.Add(new FontLocationEntry("Switch A", "SwitchA"));
                disabled.Fonts[0].Locations.Add(a.FilePath);
                disabled.Fonts[0].Locations.Add(c.FilePath);
                JsonFile.WriteJson(disabled, FontLocationList.FontLocationListFilePath);
                // One entry with two locations gives 2, so the count follows locations rather than
                // entries.
                Assert.Equal(2, FontCatalog.CountInstalledDefaultFonts());
            }
        }

        [Fact]
        public void SelectingACopyMovesTheActiveCopy()
        {
            using (var env = new TestEnvironment())
            {
                env.Register("select-dup.ttf", TestFonts.Simple("SelectDup", "Select Dup"));
                env.Register("select-dup.ttf", TestFonts.Simple("SelectDup", "Select Dup"), user: true);
                DuplicateFont dup = Find<DuplicateFont>(SyncedFonts(out _), "SelectDup");
                SingleFont other = dup.Fonts[1];

                // The chosen copy becomes the selected one and the only active copy, and the
                // duplicate as a whole stays active.
                FontCatalog.SelectDuplicateFont(dup, other);

                Assert.Same(other, dup.SelectedFont);
                Assert.Equal(new[] { false, true }, dup.Fonts.Select(f => f.IsActive));
                Assert.True(dup.IsActive);
            }
        }

        [Fact]
        public void SavedDisabledFontAndDuplicateChoiceAreRestored()
        {
            using (var env = new TestEnvironment())
            {
                env.Register("settings-a.ttf", TestFonts.Simple("SettingsA", "Settings A"));
                env.Register("settings-dup.ttf", TestFonts.Simple("SettingsDup", "Settings Dup"));
                string userCopy = env.Register("settings-dup.ttf", TestFonts.Simple("SettingsDup", "Settings Dup"), user: true);
                List<BaseFont> fonts = SyncedFonts(out _);
                // The states are set directly on the objects rather than through
                // ApplyFontActivation, so saving records the flags as they stand.
                Find<SingleFont>(fonts, "SettingsA").IsActive = false;
                DuplicateFont dup = Find<DuplicateFont>(fonts, "SettingsDup");
                dup.SelectedFont = dup.Fonts.Single(f => f.FilePath == userCopy);
                new FontSettingsManager(new ValidationInfo(50, 10, 10, 10)).SaveFontStatus(fonts, true);

                // A fresh sync builds new font objects, so restoring has to match the saved states
                // to these new fonts, not to the objects that were saved.
                List<BaseFont> restarted = SyncedFonts(out _);
                var settings = new FontSettingsManager(new ValidationInfo(50, 10, 10, 10));
                settings.LoadSettings();
                settings.ApplyCurrentSettings(restarted);

                Assert.False(Find<SingleFont>(restarted, "SettingsA").IsActive);
                DuplicateFont restored = Find<DuplicateFont>(restarted, "SettingsDup");
                Assert.Equal(userCopy, restored.SelectedFont.FilePath);
                Assert.True(restored.IsActive && restored.SelectedFont.IsActive);
                // After the restore, exactly one copy of the duplicate is active.
                Assert.Single(restored.Fonts, f => f.IsActive);
            }
        }
    }
}
