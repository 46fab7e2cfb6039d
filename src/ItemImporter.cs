/*
 * Turns a font list document into collection and group models matched against a given font list,
 * and turns models back into document entries. ImportItems runs a fixed pipeline: check counts and
 * names against the ValidationInfo limits, drop entries with invalid names, drop duplicates, then
 * build models while reporting progress. Pruning replaces the document's item and collection
 * lists, so the caller's document object changes too. Callers read the results afterwards through
 * GetImportedItems, GetNotSupportedFontNames and ValidateRlt. ToItemUnit is the static reverse
 * step used when saving.
 */
using FKModels.Font;
using FKModels.Item;
using FKModels.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace App.FontData
{
    public class ItemImporter
    {
        private readonly FontListDocument _importData;
        private readonly ValidationInfo _validationInfo;
        /// <summary>
        /// Existing user groups and collections are added to the document's own counts when the
        /// limits are checked.
        /// </summary>
        private readonly int _numUserGroups;
        private readonly int _numUserCols;
        private readonly Collection<BaseFont> _searchFonts;
        /// <summary>
        /// Names of collections already kept, shared by top-level collections and collections
        /// inside groups, so that a name survives only once across the whole import.
        /// </summary>
        private List<string> _colNames;
        private List<BaseItem> _importedItemModels;
        /// <summary>
        /// Records from LOCAL files that were set aside during model building.
        /// </summary>
        private List<FontRecord> _notSupportFonts;
        /// <summary>
        /// Set to NoData at the start of each import, then to Validate's result. Only Passed lets
        /// the import go on to build models.
        /// </summary>
        public FontConstants.FontCategory ValidateRlt { get; private set; }
        public ItemImporter(FontListDocument importData, ValidationInfo validationInfo, int numUserGroups, int numUserCols, IList<BaseFont> searchFonts)
        {
            _importData = importData;
            _validationInfo = validationInfo;
            _numUserGroups = numUserGroups;
            _numUserCols = numUserCols;
            _searchFonts = new Collection<BaseFont>(searchFonts);
        }
        public void ImportItems(IProgress<double> progress, double percentFirstStage, double percentSecondStage)
        {
            if (_importData == null || _searchFonts == null) return;
            try
            {
                // Results are reset on each call, so a failed validation leaves both lists empty
                // rather than holding an earlier run's results.
                _importedItemModels = new List<BaseItem>();
                _notSupportFonts = new List<FontRecord>();
                //validate data
                ValidateRlt = FontConstants.FontCategory.NoData;
                //initialize list collection name
                _colNames = new List<string>();
                // A failed check returns before any pruning, so the document stays unchanged.
                ValidateRlt = Validate();
                if (ValidateRlt != FontConstants.FontCategory.Passed) return;
                //remove invalid item unit
                RemoveItemHasNameNotValid();
                //remove duplicate item unit
                RemoveDuplicateData();
                //parse item unit to model item and font unit to model font
                var gap = (percentSecondStage - percentFirstStage) / _importData.Items.Count;
                // Progress steps evenly from the first to the second percentage, using the pruned
                // item count. For example, 20 and 80 with 3 items give a gap of 20 and reports of
                // 40, 60 and 80.
                var currPercent = percentFirstStage;
                foreach (var itemUnit in _importData.Items)
                {
                    // Any entry whose Type is not Collection is built as a group.
                    if (itemUnit.Type == (int)ItemType.Collection) _importedItemModels.Add(CreateCollectionModel(itemUnit.Name, itemUnit.Fonts));
                    else _importedItemModels.Add(CreateGroupModel(itemUnit));
                    if (progress == null) continue;
                    currPercent += gap;
                    progress?.Report(currPercent);
                }
            }
            catch (Exception ex)
            {
                AppLog.LogError(Process.GetCurrentProcess().ProcessName, MethodBase.GetCurrentMethod().DeclaringType.Name,
                        MethodBase.GetCurrentMethod().Name, ex.Message + ex.StackTrace, 121);
            }
        }
        public IEnumerable<BaseItem> GetImportedItems()
        {
            // Returns a copy so callers cannot change the stored results. ImportItems must have
            // run first, because it creates the list.
            return new List<BaseItem>(_importedItemModels);
        }
        public IEnumerable<string> GetNotSupportedFontNames()
        {
            var fonts = new List<string>();
            foreach (var fontUnit in _notSupportFonts) fonts.Add(fontUnit.FullName);
            // A font named by several collections is reported only once.
            return fonts.Distinct().ToList();
        }
        public static FontEntry ToItemUnit(BaseItem item)
        {
            FontEntry itemUnit;
            if (item is CollectionItem)
            {
                var collectionItem = item as CollectionItem;
                var fontUnits = new List<FontRecord>();
                foreach (var fontModel in collectionItem.Fonts)
                {
                    // A duplicate font is saved under its selected member's full name, while the
                    // family and PSName come from the duplicate itself.
                    var fontFullName = fontModel is SingleFont ? (fontModel as SingleFont).FullName : (fontModel as DuplicateFont).SelectedFont.FullName;
                    fontUnits.Add(new FontRecord(fontModel.Family, fontModel.PSName, fontFullName));
                }
                itemUnit = new FontEntry(collectionItem.Name, fontUnits);
            }
            else
            {
                // Any item that is not a CollectionItem is treated as a GroupItem.
                var groupItem = item as GroupItem;
                var colUnits = new List<FontCollection>();
                foreach (var collectionItem in groupItem.Collections)
                {
                    var fontUnits = new List<FontRecord>();
                    foreach (var fontModel in collectionItem.Fonts)
                    {
                        var fontFullName = fontModel is SingleFont ? (fontModel as SingleFont).FullName : (fontModel as DuplicateFont).SelectedFont.FullName;
                        fontUnits.Add(new FontRecord(fontModel.Family, fontModel.PSName, fontFullName));
                    }
                    colUnits.Add(new FontCollection(collectionItem.Name, fontUnits));
                }
                itemUnit = new FontEntry(groupItem.Name, colUnits);
            }
            return itemUnit;
        }
        /// <summary>
        /// Validate data before convert to model
        /// </summary>
        private FontConstants.FontCategory Validate()
        {
            if (_importData == null) return FontConstants.FontCategory.NoData;
            // Checks run in order and the first failure decides the result: empty item list, then
            // names, group count, collection count and fonts per collection.
            if (_importData.Items?.Count == 0) return FontConstants.FontCategory.NoMatchedFontFound;
            if (!ValidateItemName()) return FontConstants.FontCategory.AllNameIsInvalid;
            var groupUnits = _importData.Items.Where(item => item.Type == (int)ItemType.Group).ToList();
            //exclude group 
            var numGroups = groupUnits.Count;
            // Top-level entries that are not groups count as collections, and each group adds its
            // own collections. For example, two collections plus one group of three give one group
            // and five collections. These counts are taken before invalid and duplicate entries
            // are removed.
            var numCols = _importData.Items.Count - groupUnits.Count;
            foreach (var groupUnit in groupUnits) numCols += groupUnit.Collections.Count;
            // The user's existing counts are added, so 4 imported groups with 7 existing ones fail
            // a limit of 10.
            if (numGroups + _numUserGroups > _validationInfo.MaxNumGroup) return FontConstants.FontCategory.ExceedMaxNumGroup;
            if (numCols + _numUserCols > _validationInfo.MaxNumCollection) return FontConstants.FontCategory.ExceedMaxNumCollection;
            if (CheckExceedMaxNumFonts()) return FontConstants.FontCategory.ExceedMaxNumFonts;
            return FontConstants.FontCategory.Passed;
        }
        private bool ValidateItemName()
        {
            var countInvalidName = 0;
            foreach (var itemUnit in _importData.Items)
            {
                // A name is valid when it is non-empty and its FileUtilities.CountTextElements
                // count is at most MaxCharItemName. The flag is stored on the entry for
                // RemoveItemHasNameNotValid.
                itemUnit.IsNameValid = !string.IsNullOrEmpty(itemUnit.Name) && !(FileUtilities.CountTextElements(itemUnit.Name) > _validationInfo.MaxCharItemName);
                if (!itemUnit.IsNameValid) countInvalidName++;
                // Collections inside a group are checked only when that group's own name is valid,
                // since an invalid group is removed as a whole.
                if (itemUnit.Type != (int)ItemType.Group || !itemUnit.IsNameValid) continue;
                foreach (var colUnit in itemUnit.Collections)
                {
                    colUnit.IsNameValid = !string.IsNullOrEmpty(colUnit.Name) && !(FileUtilities.CountTextElements(colUnit.Name) > _validationInfo.MaxCharItemName);
                }
            }
            // Fails only when every top-level name is invalid; invalid names inside groups never
            // fail validation.
            return countInvalidName < _importData.Items.Count;
        }
        private bool CheckExceedMaxNumFonts()
        {
            foreach (var itemUnit in _importData.Items)
            {
                if (itemUnit.Type == (int)ItemType.Collection)
                {
                    // The limit applies to each collection separately, not to the total across the
                    // import.
                    if (itemUnit.Fonts.Count > _validationInfo.MaxNumFont) return true;
                }
                else
                {
                    foreach (var colUnit in itemUnit.Collections)
                    {
                        if (colUnit.Fonts.Count > _validationInfo.MaxNumFont) return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Remove data item unit has invalid name
        /// </summary>
        private void RemoveItemHasNameNotValid()
        {
            // The lists are replaced rather than edited, keeping only entries flagged valid by
            // ValidateItemName.
            _importData.Items = new Collection<FontEntry>(_importData.Items.Where(itemUnit => itemUnit.IsNameValid).ToList());
            foreach (var itemUnit in _importData.Items)
            {
                if (itemUnit.Type == (int)ItemType.Group)
                {
                    itemUnit.Collections = new Collection<FontCollection>(itemUnit.Collections.Where(colUnit => colUnit.IsNameValid).ToList());
                }
            }
        }
        /// <summary>
        /// Remove duplicate item base on item name
        /// </summary>
        private void RemoveDuplicateData()
        {
            // Keeps the first entry for each Type and Name pair, so a group and a collection with
            // the same name both remain after this step.
            _importData.Items = new Collection<FontEntry>(_importData.Items.GroupBy(itemUnit => new { itemUnit.Type, itemUnit.Name }).Select(groupItems => groupItems.First()).ToList());
            // Iterates over a copy because the collection handler may remove entries from
            // _importData.Items.
            foreach (var itemUnit in new List<FontEntry>(_importData.Items))
            {
                if (itemUnit.Type == (int)ItemType.Collection) RemoveDuplicateDataOfCollectionItemUnit(itemUnit);
                else RemoveDuplicateDataOfGroupItemUnit(itemUnit);
            }
        }
        /// <summary>
        /// Remove duplicate item base on item name or font PSName
        /// </summary>
        private void RemoveDuplicateDataOfCollectionItemUnit(FontEntry colUnit)
        {
            // Entries are handled in document order, so the first use of a name wins. A group
            // holding "A" ahead of a top-level collection "A" causes that later collection to be
            // dropped.
            if (_colNames.Contains(colUnit.Name))
            {
                _importData.Items.Remove(colUnit);
                return;
            }
            _colNames.Add(colUnit.Name);
            // Fonts are kept once per PSName and family pair, and the first occurrence wins.
            colUnit.Fonts = new Collection<FontRecord>(colUnit.Fonts.GroupBy(fontUnit => new { fontUnit.PSName, fontUnit.Family }).Select(groupFonts => groupFonts.First()).ToList());
        }
        /// <summary>
        /// Remove duplicate item base on item name or font PSName
        /// </summary>
        private void RemoveDuplicateDataOfGroupItemUnit(FontEntry groupUnit)
        {
            // Names are first made unique within the group, then checked against names kept
            // elsewhere.
            groupUnit.Collections = new Collection<FontCollection>(groupUnit.Collections.GroupBy(colUnit => new { colUnit.Name }).Select(groupCols => groupCols.First()).ToList());
            foreach (var colUnit in new List<FontCollection>(groupUnit.Collections))
            {
                if (_colNames.Contains(colUnit.Name))
                {
                    groupUnit.Collections.Remove(colUnit);
                    continue;
                }
                _colNames.Add(colUnit.Name);
                colUnit.Fonts = new Collection<FontRecord>(colUnit.Fonts.GroupBy(fontUnit => new { fontUnit.PSName, fontUnit.Family }).Select(groupFonts => groupFonts.First()).ToList());
            }
        }
        /// <summary>
        /// Create collection model
        /// </summary>
        private CollectionItem CreateCollectionModel(string name, IEnumerable<FontRecord> fontUnits)
        {
            var fonts = new List<BaseFont>();
            foreach (var fontUnit in fontUnits)
            {
                // For LOCAL (older list) files, records marked as disabled fonts are set aside and
                // reported through GetNotSupportedFontNames.
                if (_importData.FileType == FontConstants.BinaryChoice.FONTNAMETYPE_LOCAL && fontUnit.Type == (int)Defines.FONTFORMAT.FONTFORMAT_NONE)
                {
                    _notSupportFonts.Add(fontUnit);
                    continue;
                }
                // LOCAL files match on PSName alone. Other files also match on PSName alone
                // when the family was recorded as IMPORT_STRING_NOT_FOUND; otherwise they match on
                // family and PSName together.
                var font = _searchFonts.ToList().Find(searchFont => _importData.FileType == FontConstants.BinaryChoice.FONTNAMETYPE_LOCAL
                    ? searchFont.PSName == fontUnit.PSName : (fontUnit.Family == Defines.IMPORT_STRING_NOT_FOUND
                    ? searchFont.PSName == fontUnit.PSName : searchFont.Family == fontUnit.Family
                    && searchFont.PSName == fontUnit.PSName));
                if (font != null)
                {
                    // A matched font whose effective kind is NORMAL is left out of the collection.
                    // The effective kind is the single font's own kind, or the kind of a
                    // duplicate's selected member.
                    if ((font is SingleFont ? font as SingleFont : (font as DuplicateFont).SelectedFont).Kind == Defines.FONT_KIND.NORMAL) continue;
                }
                else
                {
                    // An unmatched record becomes a placeholder SingleFont built from its stored
                    // data. LOCAL files use the PSName, full name and type; other files use the
                    // family, PSName and full name.
                    font = new SingleFont(_importData.FileType == FontConstants.BinaryChoice.FONTNAMETYPE_LOCAL ? new FontMetaData(fontUnit.PSName, fontUnit.FullName, fontUnit.Type)
                        : new FontMetaData(fontUnit.Family, fontUnit.PSName, fontUnit.FullName));
                }
                // Matched fonts are added as the same instances found in the search list.
                fonts.Add(font);
            }
            return new CollectionItem(name, fonts);
        }
        /// <summary>
        /// Create group model
        /// </summary>
        private GroupItem CreateGroupModel(FontEntry groupUnit)
        {
            var collections = new List<CollectionItem>();
            foreach (var colUnit in groupUnit.Collections)
            {
                // The group's collections are converted in their existing order.
                collections.Add(CreateCollectionModel(colUnit.Name, colUnit.Fonts));
            }
            return new GroupItem(groupUnit.Name, collections);
        }
    }
}
