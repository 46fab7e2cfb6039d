/*
 * Keeps three settings documents read from JSON files: an item list for import, the fonts the user
 * disabled, and the chosen member of each duplicate font. LoadSettings must run first; until then
 * every lookup finds nothing and GetImportableItems returns an empty list. ApplyCurrentSettings
 * pushes the stored disable and selection state onto the live font list. The SaveFontStatus
 * overloads rebuild these documents from live state and can write them back. GetImportableItems
 * passes the loaded item document to ItemImporter, which prunes it in place.
 */
using FKModels.Font;
using FKModels.Item;
using FKModels.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace App.FontData
{
    public class FontSettingsManager
    {
        private FontListDocument dataCollection;
        private FontLocationList dataDisableFont;
        private SelectedFontList dataDuplicateFont;
        private readonly ValidationInfo collectionFileValidationInfo;

        public FontSettingsManager(ValidationInfo info)
        {
            collectionFileValidationInfo = info;
        }
        public void LoadSettings()
        {
            try
            {
                // If one read throws, the fields after it keep their previous values and the error
                // is only logged.
                dataCollection = JsonFile.ReadJson<FontListDocument>(FontListDocument.DefaultFilePath);
                dataDisableFont = JsonFile.ReadJson<FontLocationList>(FontLocationList.FontLocationListFilePath);
                dataDuplicateFont = JsonFile.ReadJson<SelectedFontList>(SelectedFontList.SelectedFontListFilePath);
            }
            catch (Exception ex)
            {
                AppLog.LogError(Process.GetCurrentProcess().ProcessName, MethodBase.GetCurrentMethod().DeclaringType.Name,
                    MethodBase.GetCurrentMethod().Name, ex.Message + ex.StackTrace, 42);
            }
        }
        public void ApplyCurrentSettings(List<BaseFont> fonts)
        {
            try
            {
                if (fonts == null) return;
                // Any font that is not a SingleFont goes to the DuplicateFont handler.
                foreach (var font in fonts)
                {
                    if (font is SingleFont) HandleSingleFontBaseOnCurrentSetting(font as SingleFont);
                    else HandleDuplicateFontBaseOnCurrentSetting(font as DuplicateFont);
                }
                // Sent once, after every font has been handled, rather than once per font.
                FontInstaller.NotifyFontChange();
            }
            catch (Exception ex)
            {
                AppLog.LogError(Process.GetCurrentProcess().ProcessName, MethodBase.GetCurrentMethod().DeclaringType.Name,
                    MethodBase.GetCurrentMethod().Name, ex.Message + ex.StackTrace, 85);
            }
        }
        public void SaveFontStatus(List<BaseFont> fonts, bool saveFile)
        {
            if (fonts == null) return;
            // Both documents are rebuilt from the same list. With saveFile false, only the
            // in-memory copies change.
            SaveFontUsabilityStatus(fonts, saveFile);
            SaveSelectionOfDuplicateFont(fonts, saveFile);
        }
        public IEnumerable<BaseItem> GetImportableItems(List<BaseFont> items)
        {
            var importedItemModels = new List<BaseItem>();
            try
            {
                if (items != null && dataCollection != null)
                {
                    // Zero existing groups and collections are passed, so only the document's own
                    // counts are checked against the limits. ImportItems also replaces
                    // dataCollection's item lists with pruned ones.
                    var createDataFromImportFile = new ItemImporter(dataCollection, collectionFileValidationInfo, 0, 0, items);
                    // No progress reporter is given, so the two percentages have no effect. If
                    // validation fails, the importer's result list stays empty and so does the
                    // returned list.
                    createDataFromImportFile.ImportItems(null, 0, 0);
                    importedItemModels = createDataFromImportFile.GetImportedItems().ToList();
                }
            }
            catch (Exception ex)
            {
                AppLog.LogError(Process.GetCurrentProcess().ProcessName, MethodBase.GetCurrentMethod().DeclaringType.Name,
                    MethodBase.GetCurrentMethod().Name, ex.Message + ex.StackTrace, 126);
            }
            return importedItemModels;
        }
        public void SaveFontStatus(List<BaseItem> collectionItems, bool saveFile)
        {
            if (collectionItems == null) return;
            // An empty document is created if none was loaded. Setting is refreshed only when it
            // is present.
            if (dataCollection == null) dataCollection = new FontListDocument();
            dataCollection.Setting?.RefreshUpdateTime();
            // The item list is replaced as a whole, so any stored item not in collectionItems
            // drops out of the saved file.
            dataCollection.Items.Clear();
            foreach (var item in collectionItems)
            {
                dataCollection.Items.Add(ItemImporter.ToItemUnit(item));
            }
            if (saveFile) JsonFile.WriteJson(dataCollection, FontListDocument.DefaultFilePath);
        }
        /// <summary>
        /// Check if font is in data disable list
        /// </summary>
        private bool CheckIfFontContainInDataDisableFont(BaseFont font)
        {
            if (font == null || dataDisableFont == null) return false;
            foreach (var fontUnit in dataDisableFont.Fonts)
            {
                // Matching uses the family and PSName pair only; the stored file locations play no
                // part here.
                if (font.Family == fontUnit.Family && font.PSName == fontUnit.PSName) return true;
            }
            return false;
        }
        /// <summary>
        /// Find current selected font of duplicate font in data duplicate font, if not used current
        /// </summary>
        private SingleFont FindSelectedFontInDataDuplicateFont(DuplicateFont dupFont)
        {
            if (dupFont == null || dataDuplicateFont == null) return null;
            foreach (var fontUnit in dataDuplicateFont.Fonts)
            {
                if (dupFont.Family == fontUnit.Family && dupFont.PSName == fontUnit.PSName)
                {
                    foreach (var singleFont in dupFont.Fonts)
                    {
                        // Returns the member whose file path equals the stored SelectedLocation.
                        // If an entry matches but no member has that path, the search goes on and
                        // may end with null.
                        if (singleFont.FilePath == fontUnit.SelectedLocation) return singleFont;
                    }
                }
            }
            return null;
        }
        private void HandleSingleFontBaseOnCurrentSetting(SingleFont font)
        {
            if (CheckIfFontContainInDataDisableFont(font))
            {
                FontCatalog.ApplySingleFontActivation(font, false, false);
            }
        }
        private void HandleDuplicateFontBaseOnCurrentSetting(DuplicateFont dupFont)
        {
            var fontSelected = FindSelectedFontInDataDuplicateFont(dupFont);
            // A stored selection is restored only when the current selection is not of NORMAL kind
            // and the stored path still matches a member.
            if (dupFont.SelectedFont.Kind != Defines.FONT_KIND.NORMAL && fontSelected != null)
            {
                dupFont.SelectedFont = fontSelected;
            }
            // A NORMAL-kind selection is always treated as active. Otherwise the font is active
            // unless its family and PSName appear in the disabled list.
            var isActive = dupFont.SelectedFont.Kind == Defines.FONT_KIND.NORMAL ? true : !CheckIfFontContainInDataDisableFont(dupFont);
            // Flags change only when FontCatalog.IsDuplicateFontActive returns true. Every member
            // is cleared first, so at most the selected member ends up active, and the duplicate
            // takes the same state.
            if (FontCatalog.IsDuplicateFontActive(dupFont, isActive))
            {
                foreach (var singleFont in dupFont.Fonts)
                {
                    singleFont.IsActive = false;
                }
                dupFont.SelectedFont.IsActive = isActive;
                dupFont.IsActive = isActive;
            }
        }
        /// <summary>
        /// Save disable font list
        /// </summary>
        private void SaveFontUsabilityStatus(List<BaseFont> fonts, bool saveFile)
        {
            if (fonts == null) return;
            if (dataDisableFont == null) dataDisableFont = new FontLocationList();
            dataDisableFont.Setting?.RefreshUpdateTime();
            dataDisableFont.Fonts.Clear();
            // Only inactive fonts are recorded, so a font turned back on drops out of the list at
            // the next save.
            foreach (var font in fonts)
            {
                if (!font.IsActive)
                {
                    var fontUnit = new FontLocationEntry(font.Family, font.PSName);
                    // A duplicate font records the paths of all its members, not just the selected
                    // one.
                    if (font is SingleFont) fontUnit.Locations.Add((font as SingleFont).FilePath);
                    else
                    {
                        foreach (var singleFont in (font as DuplicateFont).Fonts)
                        {
                            fontUnit.Locations.Add(singleFont.FilePath);
                        }
                    }
                    dataDisableFont.Fonts.Add(fontUnit);
                }
            }
            if (saveFile) JsonFile.WriteJson(dataDisableFont, FontLocationList.FontLocationListFilePath);
        }
        /// <summary>
        /// Save duplicate font selection
        /// </summary>
        private void SaveSelectionOfDuplicateFont(List<BaseFont> fonts, bool saveFile)
        {
            if (fonts == null) return;
            if (dataDuplicateFont == null) dataDuplicateFont = new SelectedFontList();
            dataDuplicateFont.Setting?.RefreshUpdateTime();
            dataDuplicateFont.Fonts.Clear();
            foreach (var font in fonts)
            {
                if (font is DuplicateFont)
                {
                    var dupFont = font as DuplicateFont;
                    // Each duplicate font gets one entry holding its selected member's path.
                    // FindSelectedFontInDataDuplicateFont compares this path with member file
                    // paths on the next apply.
                    var fontUnit = new SelectedFontEntry(dupFont.Family, dupFont.PSName, dupFont.SelectedFont.FilePath);
                    dataDuplicateFont.Fonts.Add(fontUnit);
                }
            }
            if (saveFile) JsonFile.WriteJson(dataDuplicateFont, SelectedFontList.SelectedFontListFilePath);
        }
    }
}
