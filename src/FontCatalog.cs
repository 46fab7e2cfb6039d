/*
 * Keeps a catalog of font files registered with Windows, mirrored in a saved metadata store, and
 * installs or uninstalls those fonts. An instance works in steps that share the AllFontMetaData
 * list: LoadFontMetaData fills it from the store, SyncFontFiles reconciles it with the registry
 * and saves any change, LoadReferenceData reads the reference tables, UpdateAllTableFileInfo
 * copies table data into each entry, and GetBaseFonts turns the list into single fonts and groups
 * of duplicates. The static methods act on those font objects: they call FontInstaller for each
 * file, set the IsActive flags only after successful calls, and notify the system of font changes
 * either per call or once per batch.
 */
using FKModels.SearchMP;
using FKModels.Font;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using static FKModels.Utils.Defines;

namespace App.FontData
{
    /// <summary>
    /// FontCatalogの機能を提供するクラスです。
    /// </summary>
    public class FontCatalog
    {
        /// <summary>
        /// The one list every instance method reads and edits; it is created in the constructor and
        /// never replaced, only cleared, refilled or changed in place.
        /// </summary>
        private List<FontMetaData> AllFontMetaData { get; }
        /// <summary>
        /// Set by SyncFontFiles whenever it adds, replaces or drops an entry, and cleared again
        /// right after the store is saved, so the store is written only when something changed.
        /// </summary>
        private bool flagUpdateCache;
        /// <summary>
        /// Start year of the time base used by GetFileModifiedTimeStamp; stored timestamps are
        /// compared against it, so changing it makes every saved Modified value differ and forces a
        /// full re-read on the next sync.
        /// </summary>
        private int epochYear = 1970;
        /// <summary>
        /// List of standard font file names, consulted by CheckIsStandardFont; stays null until
        /// LoadReferenceData succeeds.
        /// </summary>
        private FontNameList dataBaseFont;
        /// <summary>
        /// Per-font table entries keyed by PSName that UpdateTableFileInfo copies into each entry's
        /// MPTableInfo.
        /// </summary>
        private MPFontDataList dataMPFontData;
        private FontLibraryList dataMPFontLibrary;
        private List<MPSearchEntry> dataMPSearch;
        /// <summary>
        /// Search entry whose Selections map maker numbers to labels for GetLabelMaker; null until
        /// LoadReferenceData finds a matching entry.
        /// </summary>
        private MPSearchEntry makerSearchEntry;

        /// <summary>
        /// FontCatalogが持っているMP用フォントライブラリのデータを取得します。
        /// </summary>
        /// <value>MP用フォントライブラリのデータ。</value>
        public FontLibraryList DataMPFontLibrary
        {
            get { return dataMPFontLibrary; }
        }

        /// <summary>
        /// FontCatalogが持っているMP用検索データリストを取得します。
        /// </summary>
        /// <value>MP用検索データリスト。</value>
        public List<MPSearchEntry> DataMPSearch
        {
            get { return dataMPSearch; }
        }

        /// <summary>
        /// FontCatalogクラスのコンストラクタです。
        /// </summary>
        public FontCatalog()
        {
            flagUpdateCache = false;
            AllFontMetaData = new List<FontMetaData>();
        }

        /// <summary>
        /// 保存済みのメタデータからFontMetaDataをFontCatalogにロードします。
        /// </summary>
        public void LoadFontMetaData()
        {
            // Entries read from the store are appended to whatever the list already holds; an
            // exception leaves the entries added so far in place and is only logged.
            try
            {
                FontMetaDataStore cache = FontMetaDataFile.LoadMetaData();
                if (cache.ListFontMetaData != null)
                {
                    foreach (FontMetaData fontMetaData in cache.ListFontMetaData)
                    {
                        // FullName is recomputed on every load rather than trusted from the store:
                        // the Japanese name wins when present, otherwise the English name, so a
                        // font with only an English name gets that as its full name.
                        fontMetaData.FontInfo.FullName = !string.IsNullOrEmpty(fontMetaData.FontInfo.FontNameJP) ? fontMetaData.FontInfo.FontNameJP : fontMetaData.FontInfo.FontNameEN;
                        // Recomputed from the current path because whether a file counts as a user
                        // font depends only on where it sits.
                        fontMetaData.IsUserFont = CheckIsUserFont(fontMetaData.FilePath);
                        AllFontMetaData.Add(fontMetaData);
                    }
                }
            }
            catch (Exception e)
            {
                AppLog.LogError(Process.GetCurrentProcess().ProcessName, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, e.Message + e.StackTrace, 72);
            }
        }

        /// <summary>
        /// 保存済みのメタデータを更新します。
        /// </summary>
        public void SyncFontFiles()
        {
            try
            {
                // Every entry starts as missing; only entries whose file is found again below are
                // marked as existing, and the rest are dropped after the loop.
                foreach (FontMetaData fontMetaData in AllFontMetaData)
                {
                    fontMetaData.FlagFileExisted = false;
                }
                // Paths come from the registry, so a stored entry whose file is no longer
                // registered or no longer accessible keeps FlagFileExisted false.
                foreach (string filePath in GetRegisteredFontFilePaths().ToList())
                {
                    if (FileUtilities.IsFileAccessible(filePath))
                    {
                        // Matching is by path, ignoring case, so a path listed twice in the
                        // registry finds the same entry the second time and is not added twice.
                        int indexFontMetaData = IndexInAllFontMetaData(filePath);
                        if (indexFontMetaData >= 0)
                        {
                            AllFontMetaData[indexFontMetaData].FlagFileExisted = true;
                            // The stored Modified value is the file's write time in whole seconds
                            // since the epoch; any difference means the file changed and its font
                            // info is read again into a fresh entry.
                            if (GetFileModifiedTimeStamp(filePath) != AllFontMetaData[indexFontMetaData].Modified)
                            {
                                FontMetaData newFontMetaData = new FontMetaData(filePath);
                                // A fresh entry replaces the old one only if its font info could
                                // be read; otherwise the entry is removed, which is safe here
                                // because the loop walks the registry paths, not this list.
                                if (UpdateBasicFontInfo(newFontMetaData))
                                {
                                    AllFontMetaData[indexFontMetaData] = newFontMetaData;
                                }
                                else
                                {
                                    AllFontMetaData.RemoveAt(indexFontMetaData);
                                }
                                flagUpdateCache = true;
                            }
                        }
                        else
                        {
                            // A registered file with no entry yet is added only when its font info
                            // can be read; UpdateBasicFontInfo sets its FlagFileExisted so it
                            // survives the filter below.
                            FontMetaData newFontMetaData = new FontMetaData(filePath);
                            if (UpdateBasicFontInfo(newFontMetaData))
                            {
                                AllFontMetaData.Add(newFontMetaData);
                                flagUpdateCache = true;
                            }
                        }
                    }
                }
                // Keeps the entries seen in this pass; for example, with 10 entries of which 2
                // files were unregistered or unreadable, 8 are kept and the list is rebuilt from
                // them.
                List<FontMetaData> existingFontMetaData = AllFontMetaData.Where(fontMetaData => fontMetaData.FlagFileExisted).ToList();
                if (existingFontMetaData.Count < AllFontMetaData.Count)
                {
                    AllFontMetaData.Clear();
                    AllFontMetaData.AddRange(existingFontMetaData);
                    flagUpdateCache = true;
                }
                // One save per sync, covering additions, replacements and removals together.
                if (flagUpdateCache)
                {
                    FontMetaDataFile.SaveMetaData(new FontMetaDataStore(AllFontMetaData));
                    flagUpdateCache = false;
                }
            }
            catch (Exception e)
            {
                AppLog.LogError(Process.GetCurrentProcess().ProcessName, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, e.Message + e.StackTrace, 165);
            }
        }

        /// <summary>
        /// 会社名検索データ・フォント情報データ・検索データリスト・フォントライブラリを取得します。
        /// </summary>
        public bool LoadReferenceData()
        {
            bool success = true;
            try
            {
                // All four sources are read before any check, so a failure in one only shows in
                // the null test below unless a reader throws, in which case the rest are not read.
                dataBaseFont = JsonFile.ReadJson<FontNameList>(FontNameList.FontNameListFilePath);
                dataMPFontData = ZippedJsonLoader.ReadZippedJson<MPFontDataList>(MPFontDataList.MPFontDataFilePath);
                dataMPFontLibrary = ZippedJsonLoader.ReadZippedJson<FontLibraryList>(FontLibraryList.FontLibraryListFilePath);
                dataMPSearch = MPSearchLoader.LoadMPSearchEntries().ToList();
                if (dataMPSearch != null)
                {
                    // Scans every entry without stopping, so when several entries match, the last
                    // one becomes the maker entry used by GetLabelMaker.
                    foreach (MPSearchEntry searchEntry in dataMPSearch)
                    {
                        if (string.Equals(searchEntry.Value, a.InstallerStrings.ki(), StringComparison.OrdinalIgnoreCase))
                        {
                            makerSearchEntry = searchEntry;
                        }
                    }
                }
                // Any missing source makes the result false, but the sources that did load stay in
                // their fields and are still used by the later steps.
                if (dataBaseFont == null || dataMPFontData == null || DataMPFontLibrary == null || dataMPSearch == null)
                {
                    success = false;
                }
            }
            catch (Exception e)
            {
                success = false;
                AppLog.LogError(Process.GetCurrentProcess().ProcessName, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, e.Message + e.StackTrace, 202);
            }
            return success;
        }

        /// <summary>
        /// 会社名・フォント情報の更新を行います。
        /// </summary>
        public void UpdateAllTableFileInfo()
        {
            try
            {
                // Returns early when the list is null or when all three reference sources are
                // null, which is the case if LoadReferenceData has not run; with only some sources
                // loaded the update still runs and uses what is there.
                if (AllFontMetaData == null || dataBaseFont == null && dataMPFontData == null && dataMPFontLibrary == null)
                {
                    return;
                }
                foreach (FontMetaData fontMetaData in AllFontMetaData)
                {
                    // FlagTableInfoUpdated makes repeated calls skip entries already done; entries
                    // added or replaced by a later SyncFontFiles are new objects and are filled on
                    // the next call.
                    if (!fontMetaData.FlagTableInfoUpdated)
                    {
                        UpdateTableFileInfo(fontMetaData);
                    }
                }
            }
            catch (Exception e)
            {
                AppLog.LogError(Process.GetCurrentProcess().ProcessName, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, e.Message + e.StackTrace, 233);
            }
        }

        /// <summary>
        /// 単体フォントと重複フォントのリストを作成します。
        /// </summary>
        /// <returns>フォント (単体フォントまたは重複フォント)のリスト。</returns>
        public List<BaseFont> GetBaseFonts()
        {
            // Builds new SingleFont objects on every call, so state such as IsActive set on the
            // returned objects is not kept between calls.
            List<BaseFont> baseFonts = new List<BaseFont>();
            List<SingleFont> singleFonts = new List<SingleFont>();
            if (AllFontMetaData == null)
            {
                return baseFonts;
            }
            try
            {
                foreach (FontMetaData fontMetaData in AllFontMetaData)
                {
                    // Files whose format could not be determined are left out here;
                    // GetUnknownFormatFilePaths returns exactly those.
                    if (fontMetaData.FontInfo.Format != (int)FONTFORMAT.FONTFORMAT_NONE)
                    {
                        singleFonts.Add(new SingleFont(fontMetaData));
                    }
                }
                // Groups by the pair of Family and PSName; for example, two files with Family A
                // and PSName A-Regular plus one with B and B-Bold give one DuplicateFont of two
                // members and one SingleFont, in order of first appearance.
                foreach (var group in singleFonts.GroupBy(font => new { Family = font.Family, PSName = font.PSName }))
                {
                    if (group.Count() <= 1)
                    {
                        baseFonts.Add(group.First());
                    }
                    else
                    {
                        baseFonts.Add(new DuplicateFont(group, group.Key.Family, group.Key.PSName));
                    }
                }
            } catch (Exception e)
            {
                // On an exception the fonts grouped before it are still returned.
                AppLog.LogError(Process.GetCurrentProcess().ProcessName, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, e.Message + e.StackTrace, 278);
            }
            return baseFonts;
        }

        /// <summary>
        /// FontCatalogにロードしたフォントの中に、プロダクトキーが指定の文字列を含むフォントが有るか調べます。
        /// </summary>
        /// <returns>フォントが存在した場合はtrue。それ以外はfalse。</returns>
        public bool HasProductKeyMatch()
        {
            try
            {
                // Returns true at the first entry whose ProductKey contains any of the fragments,
                // comparing case-sensitively; entries with no key are skipped, and an exception
                // gives false.
                for (int i = 0; i < AllFontMetaData.Count; i++)
                {
                    for (int j = 0; j < FontConstants.ProductKeyFragments.Count; j++)
                    {
                        if (!string.IsNullOrEmpty(AllFontMetaData[i].FontInfo.ProductKey) && AllFontMetaData[i].FontInfo.ProductKey.Contains(FontConstants.ProductKeyFragments[j]))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                AppLog.LogError(Process.GetCurrentProcess().ProcessName, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, e.Message + e.StackTrace, 308);
            }
            return false;
        }

        /// <summary>
        /// FontCatalogにロードしたフォントの中でフォーマット不明のフォントのパスのリストを取得します。
        /// </summary>
        /// <returns>フォーマット不明のフォントのパスのリスト。</returns>
        public List<string> GetUnknownFormatFilePaths ()
        {
            List<string> filePaths = new List<string>();
            try
            {
                // Returns the paths of entries with format FONTFORMAT_NONE in list order; on an
                // exception the paths collected so far are returned.
                for (int i = 0; i < AllFontMetaData.Count; i++)
                {
                    if (AllFontMetaData[i].FontInfo.Format == (int)FONTFORMAT.FONTFORMAT_NONE)
                    {
                        filePaths.Add(AllFontMetaData[i].FilePath);
                    }
                }
            } catch (Exception e)
            {
                AppLog.LogError(Process.GetCurrentProcess().ProcessName, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, e.Message + e.StackTrace, 331);
            }
            return filePaths;
        }

        /// <summary>
        /// FontMetaDataのFontInfoを更新を行います。
        /// </summary>
        /// <param name="fontMetaData">フォント情報を取得したいFontMetaDataオブジェクト。</param>
        /// <returns>bool</returns>
        private bool UpdateBasicFontInfo(FontMetaData fontMetaData)
        {
            // Returns true only when the font file could be read; a null entry, a FAILED read or
            // an exception all give false and leave the caller to drop or skip the entry.
            if (fontMetaData == null)
            {
                return false;
            }
            try
            {
                FontInstaller.FontInfo fontInfoBasic;
                FontInstaller.SoldetroFontInfo fullInfo;
                // Two results come back: basic fields for the entry's FontInfo, and a fuller
                // record from which only the ProductKey is taken.
                var resultGetFontInfo = FontInstaller.ReadFontInfo(fontMetaData.FilePath, out fontInfoBasic, out fullInfo);
                if (resultGetFontInfo != FontConstants.FontInfoStatus.FAILED)
                {
                    fontMetaData.FontInfo.FontNameJP = fontInfoBasic.FontNameJP;
                    fontMetaData.FontInfo.FontNameEN = fontInfoBasic.FontNameEN;
                    fontMetaData.FontInfo.PSName = fontInfoBasic.PSName;
                    fontMetaData.FontInfo.Family = fontInfoBasic.Family;
                    fontMetaData.FontInfo.Version = fontInfoBasic.Version;
                    fontMetaData.FontInfo.Copyright = fontInfoBasic.Copyright;
                    fontMetaData.FontInfo.Trademarks = fontInfoBasic.Trademarks;
                    fontMetaData.FontInfo.Designer = fontInfoBasic.Designer;
                    fontMetaData.FontInfo.Description = fontInfoBasic.Description;
                    fontMetaData.FontInfo.WeightClass = fontInfoBasic.WeightClass;
                    fontMetaData.FontInfo.Format = fontInfoBasic.Format;
                    fontMetaData.FontInfo.ProductKey = fullInfo.ProductKey;
                    // Stores the current write time so the next SyncFontFiles sees no change until
                    // the file is modified again.
                    fontMetaData.Modified = GetFileModifiedTimeStamp(fontMetaData.FilePath);
                    fontMetaData.FontInfo.FullName = !string.IsNullOrEmpty(fontInfoBasic.FontNameJP) ? fontInfoBasic.FontNameJP : fontInfoBasic.FontNameEN;
                    fontMetaData.IsUserFont = CheckIsUserFont(fontMetaData.FilePath);
                    // Marks the entry as present so it is not removed by the existence filter in
                    // SyncFontFiles.
                    fontMetaData.FlagFileExisted = true;
                    return true;
                }
            }
            catch (Exception e)
            {
                AppLog.LogError(Process.GetCurrentProcess().ProcessName, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, e.Message + e.StackTrace, 384);
            }
            return false;
        }

        /// <summary>
        /// FontMetaDataのTableFileInfoを更新を行います。
        /// </summary>
        /// <param name="fontMetaData">フォント情報を取得したいFontMetaDataオブジェクト。</param>
        private void UpdateTableFileInfo(FontMetaData fontMetaData)
        {
            if (fontMetaData == null)
            {
                return;
            }
            // Each table entry with the same PSName is copied in turn, so with several matches the
            // last one wins; with none, MPTableInfo keeps its previous values.
            if (dataMPFontData != null)
            {
                foreach (MPFontData dataMPFontDataEntry in dataMPFontData.Fonts)
                {
                    if (dataMPFontDataEntry.PSName == fontMetaData.FontInfo.PSName)
                    {
                        fontMetaData.MPTableInfo.Makers = dataMPFontDataEntry.Makers;
                        fontMetaData.MPTableInfo.Langs = dataMPFontDataEntry.Langs;
                        fontMetaData.MPTableInfo.SimpleWeights = dataMPFontDataEntry.SimpleWeights;
                        fontMetaData.MPTableInfo.Classifications = dataMPFontDataEntry.Classifications;
                        fontMetaData.MPTableInfo.ImageWords = dataMPFontDataEntry.ImageWords;
                        fontMetaData.MPTableInfo.Usages = dataMPFontDataEntry.Usages;
                        // The label is null when the search data or the maker entry is missing and
                        // an empty string when no selection matches the maker number.
                        fontMetaData.MPTableInfo.LabelMakers = GetLabelMaker(fontMetaData.MPTableInfo.Makers);
                    }
                }
            }
            // Computed even when the table data is missing, since it depends only on the path and
            // the standard font list.
            fontMetaData.IsStandardFont = CheckIsStandardFont(fontMetaData.FilePath);
            // Set in every case, including no table match, so this entry is not processed again by
            // UpdateAllTableFileInfo.
            fontMetaData.FlagTableInfoUpdated = true;
        }

        /// <summary>
        /// FontMetaDataの対象のフォントのインデックスを取得します。
        /// </summary>
        /// <param name="filePath">フォントファイルパス。</param>
        /// <returns>フォントが存在した場合はFontMetaDataのインデックス。それ以外は-1。</returns>
        private int IndexInAllFontMetaData(string filePath)
        {
            // Linear scan comparing paths ordinally and ignoring case; gives -1 when the list is
            // null or has no match.
            if (AllFontMetaData != null)
            {
                for (int i = 0; i < AllFontMetaData.Count; i++)
                {
                    if (string.Equals(AllFontMetaData[i].FilePath, filePath, StringComparison.OrdinalIgnoreCase))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// 標準フォントか確認を行います。
        /// </summary>
        /// <param name="filePath">フォントファイルパス。</param>
        /// <returns>標準フォントだった場合はtrue。それ以外はfalse。</returns>
        private bool CheckIsStandardFont(string filePath)
        {
            // Both conditions must hold: the path contains the Windows fonts folder, ignoring
            // case, and its file name appears in the standard font list; with that list not loaded
            // every font counts as non-standard.
            if (dataBaseFont == null)
            {
                return false;
            }
            if (filePath.IndexOf(FontConstants.WindowsFontsFolder, StringComparison.CurrentCultureIgnoreCase) < 0)
            {
                return false;
            }
            foreach (string cStandardFont in dataBaseFont.Fonts)
            {
                // Compares only the file name, so a path in the fonts folder whose name is on the
                // list matches regardless of subfolder or letter case.
                if (string.Equals(Path.GetFileName(filePath), cStandardFont, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// ユーザーフォントか確認を行います。
        /// </summary>
        /// <param name="filePath">フォントファイルパス。</param>
        /// <returns>ユーザーフォントだった場合はtrue。それ以外はfalse。</returns>
        private bool CheckIsUserFont(string filePath)
        {
            // A substring test, ignoring case, so any path containing the per-user fonts folder
            // counts as a user font.
            return filePath.IndexOf(FontConstants.LocalAppDataFontFolder, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }


        /// <summary>
        /// テーブルから取得したメーカー番号から、対応したラベルを取得します。
        /// </summary>
        /// <param name="valueMakers">メーカー番号。</param>
        /// <returns>取得したラベルと文字列。</returns>
        private string GetLabelMaker(int valueMakers)
        {
            // Null here tells the caller the search data is unavailable, as distinct from the
            // empty string returned when no selection matches.
            if (dataMPSearch == null || makerSearchEntry == null)
            {
                return null;
            }
            foreach (MPSelectionEntry selectionEntry in makerSearchEntry.Selections)
            {
                // A selection value that is not a number leaves value at 0, so such a selection
                // matches maker number 0; for other numbers the first matching selection's label
                // is returned.
                int.TryParse(selectionEntry.Value, out int value);
                if (value == valueMakers)
                {
                    return selectionEntry.Label;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// フォントファイルの最終更新日時の取得を行います。
        /// </summary>
        /// <param name="filePath">フォントファイルパス。</param>
        /// <returns>取得したフォントファイルの最終更新日時。</returns>
        private long GetFileModifiedTimeStamp(string filePath)
        {
            // The write time in UTC, minus the start of epochYear, cut to whole seconds; a file
            // last written one day and 30 seconds after that start gives 86430.
            FileInfo fileInfo = new FileInfo(filePath);
            return (long)fileInfo.LastWriteTimeUtc.Subtract(new DateTime(epochYear, 1, 1)).TotalSeconds;
        }

        /// <summary>
        /// レジストリ上のフォントファイルパスを取得を行います。
        /// </summary>
        /// <returns> IEnumerable<string> </returns>
        public static IEnumerable<string> GetRegisteredFontFilePaths()
        {
            // Machine-wide entries are paired with the Windows fonts folder and per-user entries
            // with the per-user fonts folder; if one lookup throws, the paths gathered from
            // earlier lookups are still returned, and the same path may appear more than once.
            List<string> fontPath = new List<string>();
            try
            {
                fontPath.AddRange(GetFontFilePaths(FontConstants.WindowsFontsFolder, FontConstants.FontsRegistryKey, true));
                fontPath.AddRange(GetFontFilePaths(FontConstants.WindowsFontsFolder, FontConstants.Type1FontsRegistryKey, true));
                fontPath.AddRange(GetFontFilePaths(FontConstants.LocalAppDataFontFolder, FontConstants.FontsRegistryKey, false));
                fontPath.AddRange(GetFontFilePaths(FontConstants.LocalAppDataFontFolder, FontConstants.Type1FontsRegistryKey, false));
            }
            catch (Exception e)
            {
                AppLog.LogError(Process.GetCurrentProcess().ProcessName, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, e.Message + e.StackTrace, 535);
            }
            return fontPath;
        }

        /// <summary>
        /// レジストリから指定したフォントのパスの取得を行います。
        /// </summary>
        /// <param name="folder">指定フォント保存ルートパス。</param>
        /// <param name="registryKey">レジストリのパス。</param>
        /// <param name="isLocal">ローカルのレジストリだった場合はtrue。ユーザーのレジストリの場合はfalse。</param>
        /// <returns>指定したフォントのパス。</returns>
        private static List<string> GetFontFilePaths(string folder, string registryKey, bool isLocal)
        {
            List<string> paths = new List<string>();
            // true reads under HKEY_LOCAL_MACHINE and false under HKEY_CURRENT_USER; a missing key
            // gives an empty list.
            var regkey = isLocal ? Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registryKey) : Microsoft.Win32.Registry.CurrentUser.OpenSubKey(registryKey);
            if (regkey != null)
            {
                foreach (string valuename in regkey.GetValueNames())
                {
                    List<string> entries = new List<string>();
                    var value = regkey.GetValue(valuename);
                    // A value holding several strings is split into entries, and any other value
                    // is turned into one string.
                    if (value is Array)
                    {
                        foreach (var item in value as IEnumerable<object>)
                        {
                            entries.Add(item.ToString());
                        }
                    }
                    else
                    {
                        entries.Add(value.ToString());
                    }
                    foreach (string entry in entries)
                    {
                        string directory = Path.GetDirectoryName(entry);
                        // Entries without a directory are taken as file names in folder, and
                        // entries whose directory resolves to folder are kept; entries in any
                        // other directory are left out.
                        if (string.IsNullOrEmpty(directory) || string.Equals(Path.GetFullPath(directory), Path.GetFullPath(folder), StringComparison.OrdinalIgnoreCase))
                        {
                            // Combining gives folder plus name for a bare name such as x.ttf; for
                            // an entry that already has a rooted directory the result is the entry
                            // itself.
                            paths.Add(Path.Combine(folder, entry));
                        }
                    }
                }
                regkey.Close();
            }
            return paths;
        }

        /// <summary>
        /// フォントのインストールを行います。
        /// </summary>
        /// <param name="filePath">フォントファイルパス。</param>
        /// <param name="isInstall">インストールの場合はtrue。アンインストールの場合はfalse。</param>
        /// <returns>bool</returns>
        public static bool IsFontFileInstalled(string filePath, bool isInstall)
        {
            // An empty or null path returns false without calling the installer; otherwise the
            // result is whatever the install or uninstall call returns.
            if (string.IsNullOrEmpty(filePath))
            {
                return false;
            }
            return isInstall ? FontInstaller.InstallFont(filePath) : FontInstaller.UninstallFont(filePath);
        }

        /// <summary>
        /// 対象の重複フォントからひとつを選択しインストールを行います。
        /// </summary>
        /// <param name="isInstall">インストールする場合はtrue。アンインストールの場合はfalse。</param>
        /// <returns>bool</returns>
        public static bool IsDuplicateFontActive(DuplicateFont duplicateFont, bool isInstall)
        {
            int failures = 0;
            if (duplicateFont != null)
            {
                // The selected member is installed or uninstalled as asked, and every other member
                // is uninstalled in both cases, so at most the selected file of a group stays
                // installed.
                foreach (SingleFont singleFont in duplicateFont.Fonts)
                {
                    if (singleFont == duplicateFont.SelectedFont)
                    {
                        failures += IsFontFileInstalled(singleFont.FilePath, isInstall) ? 0 : 1;
                    }
                    else
                    {
                        failures += IsFontFileInstalled(singleFont.FilePath, false) ? 0 : 1;
                    }
                }
            }
            // One failure among the members makes the whole call false; a null group returns true
            // without touching any file.
            return failures == 0;
        }

        /// <summary>
        /// 複数のフォントファイルパスの全てのフォントのインストールを行います。
        /// </summary>
        /// <param name="filePaths">フォントファイルパスリスト。</param>
        /// <returns>処理に成功したフォント数。</returns>
        public static int CountInstalledFiles(List<string> filePaths)
        {
            // One system notification is sent after the whole list, even an empty one; a null list
            // returns 0 without notifying.
            int count = 0;
            if (filePaths != null)
            {
                for (int i = 0; i < filePaths.Count; i++)
                {
                    count += FontInstaller.InstallFont(filePaths[i]) ? 1 : 0;
                }
                FontInstaller.NotifyFontChange();
            }
            return count;
        }

        /// <summary>
        /// 複数のフォントファイルパスの全てのフォントのアンインストールを行います。
        /// </summary>
        /// <param name="filePaths">フォントファイルパスリスト。</param>
        /// <returns>処理に成功したフォント数。</returns>
        public static int CountUninstalledFiles(List<string> filePaths)
        {
            // Mirrors CountInstalledFiles with uninstall calls: the count is the number of paths
            // whose uninstall succeeded, and one notification follows the list.
            int count = 0;
            if (filePaths != null)
            {
                for (int i = 0; i < filePaths.Count; i++)
                {
                    count += FontInstaller.UninstallFont(filePaths[i]) ? 1 : 0;
                }
                FontInstaller.NotifyFontChange();
            }
            return count;
        }

        /// <summary>
        /// TableFilesからフォントを取り出しそれらをアンインストールを行います。
        /// </summary>
        /// <returns>成功したフォントの数。</returns>
        public static int CountInstalledDefaultFonts()
        {
            // Reads the location list and flattens the Locations of all its entries into one list
            // of paths, then uninstalls each of them and returns how many succeeded.
            FontLocationList disabledFonts = JsonFile.ReadJson<FontLocationList>(FontLocationList.FontLocationListFilePath);
            List<string> locations = new List<string>();
            for (int i = 0; i < disabledFonts.Fonts.Count; i++)
            {
                locations.AddRange(disabledFonts.Fonts[i].Locations);
            }
            return CountUninstalledFiles(locations);
        }

        /// <summary>
        /// 対象のフォントのインストール・アンインストールを行います。
        /// </summary>
        /// <param name="progress">進捗。</param>
        /// <param name="baseFont">対象のフォント。</param>
        /// <param name="isInstall">インストールする場合はtrue。アンインストールの場合はfalse。</param>
        /// <returns>ResourceKind</returns>
        public static FontConstants.ResourceKind ApplyFontActivation(IProgress<double> progress, BaseFont baseFont, bool isInstall, bool isNotifySystemFontChange)
        {
            // Progress is reported only as 0 before the work and 100 after it, with nothing in
            // between.
            if (progress != null)
            {
                progress.Report(0);
            }
            FontConstants.ResourceKind operationResult;
            // Anything that is not a SingleFont is cast with as, so a null font or another
            // BaseFont subtype reaches the duplicate path as null and gives FAILED.
            if (baseFont is SingleFont)
            {
                operationResult = ApplySingleFontActivation(baseFont as SingleFont, isInstall, isNotifySystemFontChange);
            }
            else
            {
                operationResult = ApplyDuplicateFontActivation(baseFont as DuplicateFont, isInstall, isNotifySystemFontChange);
            }
            if (progress != null)
            {
                progress.Report(100);
            }
            return operationResult;
        }

        /// <summary>
        /// 対象の複数のフォントのインストール・アンインストールを行います。
        /// </summary>
        /// <param name="fonts">フォントリスト。</param>
        /// <param name="isInstall">インストールする場合はtrue。アンインストールの場合はfalse。</param>
        /// <returns>処理に成功したフォント数。</returns>
        public static int ApplyFontActivationToAll(IProgress<double> progress, List<BaseFont> fonts, bool isInstall)
        {
            if (fonts == null)
            {
                return 0;
            }
            int success = 0;
            // Each font adds an equal share; with 4 fonts the reports are 25, 50, 75 and 100. With
            // an empty list the loop never runs, so nothing is reported and only the final
            // notification is sent.
            double percent = 100.0 / fonts.Count;
            double currentProgress = 0;
            foreach (BaseFont font in fonts)
            {
                // Per-font notifications are turned off and a single one is sent after the loop;
                // only SUCCESS results are counted, not UNKNOWN or NOT_INSTALLED.
                if (ApplyFontActivation(null, font, isInstall, false) == FontConstants.ResourceKind.SUCCESS)
                {
                    success++;
                }
                currentProgress += percent;
                if (progress != null)
                {
                    progress.Report(currentProgress);
                }
            }
            FontInstaller.NotifyFontChange();
            return success;
        }

        /// <summary>
        /// 単体フォントのインストール・アンインストールを行います。
        /// </summary>
        /// <param name="singleFont">単体フォント。</param>
        /// <param name="isInstall">インストールの場合はtrue。アンインストールの場合はfalse。</param>
        /// <param name="isNotifySystemFontChange">システムに変更を通知を行う場合はtrue。それ以外の場合はfalse。</param>
        /// <returns>ResourceKind</returns>
        public static FontConstants.ResourceKind ApplySingleFontActivation(SingleFont singleFont, bool isInstall, bool isNotifySystemFontChange)
        {
            FontConstants.ResourceKind operationResult = FontConstants.ResourceKind.FAILED;
            if (singleFont == null)
            {
                return operationResult;
            }
            try
            {
                // Fonts of kind UNKNOWN or NOT_INSTALLED return their own result at once, touching
                // no file and leaving IsActive as it is.
                switch (singleFont.Kind)
                {
                    case FONT_KIND.UNKNOWN: return FontConstants.ResourceKind.UNKNOWN;
                    case FONT_KIND.NOT_INSTALLED: return FontConstants.ResourceKind.NOT_INSTALLED;
                    default:
                        operationResult = IsFontFileInstalled(singleFont.FilePath, isInstall) ? FontConstants.ResourceKind.SUCCESS : FontConstants.ResourceKind.FAILED;
                        // The notification is sent whether or not the file call succeeded.
                        if (isNotifySystemFontChange)
                        {
                            FontInstaller.NotifyFontChange();
                        }
                        // IsActive follows the request only after success, so a failed install or
                        // uninstall leaves the font's state unchanged.
                        if (operationResult == FontConstants.ResourceKind.SUCCESS)
                        {
                            singleFont.IsActive = isInstall;
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                AppLog.LogError(Process.GetCurrentProcess().ProcessName, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, e.Message + e.StackTrace, 829);
            }
            return operationResult;
        }

        /// <summary>
        /// 重複フォントのインストール・アンインストールを行います。
        /// </summary>
        /// <param name="duplicateFont">重複フォント。</param>
        /// <param name="isInstall">インストールの場合はtrue。アンインストールの場合はfalse。</param>
        /// <param name="isNotifySystemFontChange">システムに変更を通知を行う場合はtrue。それ以外の場合はfalse。</param>
        /// <returns>ResourceKind</returns>
        public static FontConstants.ResourceKind ApplyDuplicateFontActivation(DuplicateFont duplicateFont, bool isInstall, bool isNotifySystemFontChange)
        {
            FontConstants.ResourceKind operationResult = FontConstants.ResourceKind.FAILED;
            if (duplicateFont == null)
            {
                return operationResult;
            }
            try
            {
                SingleFont selectedFont = duplicateFont.SelectedFont;
                // Only the selected member's kind decides whether the group is processed; the
                // kinds of the other members are not checked.
                switch (selectedFont.Kind)
                {
                    case FONT_KIND.UNKNOWN: return FontConstants.ResourceKind.UNKNOWN;
                    case FONT_KIND.NOT_INSTALLED: return FontConstants.ResourceKind.NOT_INSTALLED;
                    default:
                        // A null SelectedFont throws before this point, and the caught exception
                        // makes the result FAILED.
                        operationResult = IsDuplicateFontActive(duplicateFont, isInstall) ? FontConstants.ResourceKind.SUCCESS : FontConstants.ResourceKind.FAILED;
                        if (isNotifySystemFontChange)
                        {
                            FontInstaller.NotifyFontChange();
                        }
                        if (operationResult == FontConstants.ResourceKind.SUCCESS)
                        {
                            // On success every member is first marked inactive, then the selected
                            // member and the group take the requested state, matching the files
                            // that IsDuplicateFontActive left installed.
                            foreach (SingleFont singleFont in duplicateFont.Fonts)
                            {
                                singleFont.IsActive = false;
                            }
                            duplicateFont.SelectedFont.IsActive = isInstall;
                            duplicateFont.IsActive = isInstall;
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                AppLog.LogError(Process.GetCurrentProcess().ProcessName, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, e.Message + e.StackTrace, 893);
            }
            return operationResult;
        }

        /// <summary>
        /// 現在選択中の重複フォントのフォントを変更を行います。
        /// </summary>
        /// <param name="duplicateFont">重複フォント。</param>
        /// <param name="selectedFont">選択するフォント。</param>
        public static void SelectDuplicateFont(DuplicateFont duplicateFont, SingleFont selectedFont)
        {
            // A null group or a font that is not one of its members changes nothing.
            if (duplicateFont == null || !duplicateFont.Fonts.Contains(selectedFont))
            {
                return;
            }
            // The check is on the selection before the change: when it has kind UNKNOWN, the
            // selection is not switched at all.
            if (duplicateFont.SelectedFont.Kind != FONT_KIND.UNKNOWN)
            {
                duplicateFont.SelectedFont = selectedFont;
                // Re-applies the group's current state with the new selection and notifies the
                // system: an active group gets the new member installed and all others
                // uninstalled, and an inactive group has every member uninstalled. The result is
                // not returned, and on failure the new selection stays set.
                ApplyDuplicateFontActivation(duplicateFont, duplicateFont.IsActive, true);
            }
        }
    }
}
