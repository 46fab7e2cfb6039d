/*
 * Checks how saved items and older font lists become collections and groups. An ItemImporter is
 * built from a FontListDocument, the limits, and the counts of the user's existing groups and
 * collections. ImportItems then runs, and ValidateRlt, GetImportedItems and
 * GetNotSupportedFontNames give the outcome. Font builds in-memory fonts with no files behind
 * them, and Collection and Group build document entries.
 */
using FKModels.Font;
using FKModels.Item;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using static FKModels.Utils.Defines;

namespace App.FontData.Tests
{
    public class ImportTests
    {
        /// <summary>
        /// The cases below show what these numbers allow. A name of eight characters fails while
        /// one of five text elements passes, a second group or a fourth collection is too many, and
        /// a collection of three fonts exceeds the limit.
        /// </summary>
        private static readonly ValidationInfo Limits = new ValidationInfo(5, 1, 3, 2);

        private static SingleFont Font(string family, string psName, bool standard = false)
        {
            var metaData = new FontMetaData("/fonts/" + psName + ".ttf") { IsStandardFont = standard };
            metaData.FontInfo.Family = family;
            metaData.FontInfo.PSName = psName;
            metaData.FontInfo.FullName = family;
            metaData.FontInfo.Format = (int)FONTFORMAT.FONTFORMAT_TTF;
            return new SingleFont(metaData);
        }

        private static FontEntry Collection(string name, params string[] psNames)
        {
            return new FontEntry(name, psNames.Select(ps => new FontRecord(ps + " Family", ps, ps)).ToList());
        }

        private static FontEntry Group(string name, params FontEntry[] collections)
        {
            // FontEntry built from FontCollection objects is a group, and built from FontRecord
            // objects it is a collection.
            return new FontEntry(name, collections.Select(c => new FontCollection(c.Name, c.Fonts)).ToList());
        }

        private static ItemImporter Import(FontListDocument document, IList<BaseFont> fonts, int userGroups = 0, int userCollections = 0, ValidationInfo limits = null)
        {
            var importer = new ItemImporter(document, limits ?? Limits, userGroups, userCollections, fonts);
            importer.ImportItems(null, 0, 100);
            return importer;
        }

        private static FontListDocument Document(params FontEntry[] entries)
        {
            var document = new FontListDocument();
            foreach (FontEntry entry in entries) document.Items.Add(entry);
            return document;
        }

        [Fact]
        public void SavedCollectionsAndGroupsComeBackMatchedToTheCurrentFonts()
        {
            using (new TestEnvironment())
            {
                SingleFont a = Font("Saved A", "SavedA"), b = Font("Saved B", "SavedB");
                var items = new List<BaseItem>
                {
                    new CollectionItem("Work", new List<BaseFont> { a, b }),
                    new GroupItem("Sets", new List<CollectionItem> { new CollectionItem("Inner", new List<BaseFont> { b }) })
                };
                // The items are saved through the same SaveFontStatus call that the program uses
                // for fonts.
                new FontSettingsManager(Limits).SaveFontStatus(items, true);

                SingleFont a2 = Font("Saved A", "SavedA"), b2 = Font("Saved B", "SavedB");
                var settings = new FontSettingsManager(Limits);
                settings.LoadSettings();
                // The fonts are passed as b2, a2, yet Work comes back as a2, b2. The order comes
                // from the saved item, and the fonts are new objects matched by name.
                List<BaseItem> restored = settings.GetImportableItems(new List<BaseFont> { b2, a2 }).ToList();

                var work = Assert.IsType<CollectionItem>(restored[0]);
                Assert.Equal("Work", work.Name);
                Assert.Equal(new BaseFont[] { a2, b2 }, work.Fonts);
                var sets = Assert.IsType<GroupItem>(restored[1]);
                Assert.Equal(("Sets", "Inner"), (sets.Name, sets.Collections.Single().Name));
                Assert.Same(b2, sets.Collections[0].Fonts.Single());
            }
        }

        [Fact]
        public void OlderListIsReadAndMatchedOnPostScriptName()
        {
            string path = Path.GetTempFileName();
            try
            {
                // The placeholders are the full name, the PostScript name and the type.
                string record = "<dict><key>FullName</key><string>{0}</string><key>PostScriptName</key><string>{1}</string><key>Type</key><integer>{2}</integer></dict>";
                // The collection name has spaces around it, and the assertion below expects "Old",
                // so names are trimmed.
                string xml = "<plist><array><dict><key>CollectionName</key><string> Old </string><key>FontList</key><array>"
                    + string.Format(record, "Older Sans Regular", "OlderSans", 2) + string.Format(record, "Bitmap", "Bitmap", 5)
                    + string.Format(record, "Gone Sans", "GoneSans", 1) + "</array></dict></array></plist>";
                TestEnvironment.WriteOlderList(path, xml);
                SingleFont installed = Font("Older Sans", "OlderSans");

                FontListDocument document = CompressedFontListReader.LoadFontList(path);
                ItemImporter importer = Import(document, new List<BaseFont> { installed }, limits: new ValidationInfo(5, 10, 10, 10));

                Assert.Equal(FontConstants.BinaryChoice.FONTNAMETYPE_LOCAL, document.FileType);
                var old = Assert.IsType<CollectionItem>(importer.GetImportedItems().Single());
                Assert.Equal("Old", old.Name);
                // The record's full name "Older Sans Regular" differs from the installed font's
                // "Older Sans", so the match is made on the PostScript name alone.
                Assert.Same(installed, old.Fonts[0]);
                var gone = Assert.IsType<SingleFont>(old.Fonts[1]);
                // A font that isn't installed stays in the collection as an inactive NOT_INSTALLED
                // SingleFont carrying the record's names. The type 5 record is left out of the
                // collection and listed as not supported.
                Assert.Equal(("GoneSans", "Gone Sans", FONT_KIND.NOT_INSTALLED, false), (gone.PSName, gone.FullName, gone.Kind, gone.IsActive));
                Assert.Equal(new[] { "Bitmap" }, importer.GetNotSupportedFontNames());
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Theory]
        [InlineData(FontConstants.FontCategory.NoMatchedFontFound)]
        [InlineData(FontConstants.FontCategory.AllNameIsInvalid)]
        [InlineData(FontConstants.FontCategory.ExceedMaxNumGroup)]
        [InlineData(FontConstants.FontCategory.ExceedMaxNumCollection)]
        [InlineData(FontConstants.FontCategory.ExceedMaxNumFonts)]
        [InlineData(FontConstants.FontCategory.Passed)]
        public void ValidationGivesEachCategory(FontConstants.FontCategory expected)
        {
            FontListDocument document;
            int userGroups = 0, userCollections = 0;
            switch (expected)
            {
                // An empty document gives NoMatchedFontFound.
                case FontConstants.FontCategory.NoMatchedFontFound: document = Document(); break;
                // The empty name and the eight-character name both fail the length rule, so no
                // item is left.
                case FontConstants.FontCategory.AllNameIsInvalid: document = Document(Collection(""), Collection("Too long")); break;
                // One existing group plus one new group makes two, above the limit of one.
                case FontConstants.FontCategory.ExceedMaxNumGroup: document = Document(Group("G", Collection("C"))); userGroups = 1; break;
                // A group's collections count too: 1 + 2 new and 1 existing exceed 3.
                case FontConstants.FontCategory.ExceedMaxNumCollection: document = Document(Collection("A"), Group("G", Collection("B"), Collection("C"))); userCollections = 1; break;
                // The collection holds three fonts, one more than allowed, even inside a group;
                // the fonts need not be installed to count.
                case FontConstants.FontCategory.ExceedMaxNumFonts: document = Document(Group("G", Collection("C", "X", "Y", "Z"))); break;
                // "Too long" is dropped, but A with two fonts passes, so one item is imported.
                default: document = Document(Collection("A", "X", "Y"), Collection("Too long")); break;
            }

            ItemImporter importer = Import(document, new List<BaseFont>(), userGroups, userCollections);

            Assert.Equal(expected, importer.ValidateRlt);
            // Nothing is imported unless the category is Passed.
            Assert.Equal(expected == FontConstants.FontCategory.Passed ? 1 : 0, importer.GetImportedItems().Count());
        }

        [Fact]
        public void InvalidNamesAndDuplicatesAreDropped()
        {
            SingleFont x = Font("X Family", "X"), y = Font("Y Family", "Y");
            // Five text elements: the combining marks count with their letters.
            string accented = "e\u0301e\u0301e\u0301e\u0301e\u0301";
            // The first A keeps X only once and the second A is dropped. Inside G, A, the second B
            // and the empty name are dropped too, leaving B with Y.
            FontListDocument document = Document(Collection("A", "X", "X"), Collection("A", "Y"), Collection("Too long", "X"),
                Group("G", Collection("A", "Y"), Collection("B", "Y"), Collection("B", "X"), Collection("", "X")), Collection(accented, "Y"));

            List<BaseItem> items = Import(document, new List<BaseFont> { x, y }, limits: new ValidationInfo(5, 10, 10, 10)).GetImportedItems().ToList();

            // The accented name is ten characters long but only five text elements, so it fits the
            // limit of five.
            Assert.Equal(new[] { "A", "G", accented }, items.Select(i => i.Name));
            Assert.Equal(new BaseFont[] { x }, ((CollectionItem)items[0]).Fonts);
            CollectionItem b = ((GroupItem)items[1]).Collections.Single();
            Assert.Equal(("B", y), (b.Name, b.Fonts.Single()));
        }

        [Fact]
        public void StandardFontsAreKeptOutOfCollections()
        {
            // Standard fonts are left out of collection A, and A stays as an empty collection
            // rather than being dropped.
            SingleFont standard = Font("X Family", "X", standard: true), added = Font("Y Family", "Y");
            // A record with IMPORT_STRING_NOT_FOUND as its first value is still matched on its
            // PostScript name.
            var record = new FontRecord(IMPORT_STRING_NOT_FOUND, "Y", "Y");

            var items = Import(Document(Collection("A", "X"), new FontEntry("B", new List<FontRecord> { record })), new List<BaseFont> { standard, added }).GetImportedItems();

            Assert.Empty(((CollectionItem)items.First()).Fonts);
            Assert.Same(added, ((CollectionItem)items.Last()).Fonts.Single());
        }
    }
}
