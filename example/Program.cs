/*
 * Runs the font data layer from the console, or, when the first argument is "install" or
 * "uninstall", drives AppInstaller's after-install or after-uninstall step and exits. The font
 * path copies the shipped data, builds the catalog, applies the saved settings and restores the
 * saved items. It then reads commands until a blank line or the end of input. Each command that
 * gets past the switch saves the fonts and items and prints the whole state again, so the saved
 * files follow the last change.
 */
using App.FontData;
using FKModels.Font;
using FKModels.Item;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;

/// <summary>
/// Does the host program's part: runs the font data layer as the font manager does, or hosts
/// AppInstaller as InstallUtil does ("install desktop=true version=V", "uninstall").
/// </summary>
public static class Program
{
    /// <summary>
    /// One set of limits goes both to the settings manager and to every import, so saved and
    /// imported items are checked against the same numbers.
    /// </summary>
    private static readonly ValidationInfo Limits = new ValidationInfo(50, 20, 100, 1000);

    public static void Main(string[] args)
    {
        // Logging is set up before either path, so errors from the installer and from loading both
        // reach the log file.
        ConfigureLog();
        if (args.Length > 0 && (args[0] == "install" || args[0] == "uninstall"))
        {
            RunInstaller(args[0], args.Skip(1).ToArray());
            return;
        }
        // This runs before the catalog is built, so LoadReferenceData finds the reference files in
        // the common data folder even on a first run.
        CopyReferenceData();

        // The cached metadata is read before the font files are synced, and the reference data is
        // loaded before UpdateAllTableFileInfo applies it; the tests call these in the same order.
        var catalog = new FontCatalog();
        catalog.LoadFontMetaData();
        catalog.SyncFontFiles();
        catalog.LoadReferenceData();
        catalog.UpdateAllTableFileInfo();
        List<BaseFont> fonts = catalog.GetBaseFonts();

        var settings = new FontSettingsManager(Limits);
        // LoadSettings must come first. ApplyCurrentSettings then sets the fonts' saved states,
        // and GetImportableItems matches the saved items to these same font objects; ToList gives
        // a list that imports can extend.
        settings.LoadSettings();
        settings.ApplyCurrentSettings(fonts);
        List<BaseItem> items = settings.GetImportableItems(fonts).ToList();

        Print(catalog, fonts, items);

        string line;
        // Stops at the end of input or at a line that is empty or holds only spaces.
        while ((line = Console.ReadLine()) != null && line.Trim().Length > 0)
        {
            string[] words = line.Trim().Split(' ');
            // The second word must equal a PostScript name exactly, and font is null without one.
            // The split is on single spaces, so "on  X" gives an empty second word and no font.
            BaseFont font = words.Length > 1 ? fonts.Find(f => f.PSName == words[1]) : null;
            switch (words[0])
            {
                case "off":
                case "on":
                    Console.WriteLine(font == null ? "no such font" : FontCatalog.ApplyFontActivation(null, font, words[0] == "on", true).ToString());
                    break;
                case "select":
                    var duplicate = font as DuplicateFont;
                    if (duplicate == null || words.Length < 3) Console.WriteLine("no such duplicate font");
                    else FontCatalog.SelectDuplicateFont(duplicate, duplicate.Fonts[int.Parse(words[2])]);
                    break;
                case "import":
                    // Substring(7) drops "import " and the following space, so a path that
                    // contains spaces stays whole.
                    items.AddRange(Import(line.Trim().Substring(7), fonts, items));
                    break;
                default:
                    Console.WriteLine("commands: off PSNAME, on PSNAME, select PSNAME N, import FILE");
                    // continue skips the save and the reprint below, so an unknown command changes
                    // nothing.
                    continue;
            }
            settings.SaveFontStatus(fonts, true);
            settings.SaveFontStatus(items, true);
            Print(catalog, fonts, items);
        }
    }

    /// <summary>
    /// The program logs through log4net; this appends every level to AppLog.LogFilePath.
    /// </summary>
    private static void ConfigureLog()
    {
        var appender = new FileAppender { File = AppLog.LogFilePath, AppendToFile = true, Layout = new PatternLayout("%date %message%newline") };
        // log4net needs ActivateOptions before the appender is used; it opens the file with the
        // properties set above.
        appender.ActivateOptions();
        BasicConfigurator.Configure(appender);
    }

    /// <summary>
    /// Puts the shipped reference data where the installer would, keeping files already there.
    /// </summary>
    private static void CopyReferenceData()
    {
        Directory.CreateDirectory(FontConstants.CommonAppDataFolder);
        // Only the top-level files of the data folder beside the executable are copied, and that
        // folder has to exist for GetFiles to succeed.
        foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data")))
        {
            string target = Path.Combine(FontConstants.CommonAppDataFolder, Path.GetFileName(file));
            if (!File.Exists(target)) File.Copy(file, target);
        }
    }

    private static IEnumerable<BaseItem> Import(string filePath, List<BaseFont> fonts, List<BaseItem> items)
    {
        FontListDocument document = CompressedFontListReader.LoadFontList(filePath);
        if (document == null)
        {
            Console.WriteLine("not an older font list: " + filePath);
            return new List<BaseItem>();
        }
        // The existing counts go in so that the limits cover old and new items together, and
        // collections inside groups count as collections.
        int groups = items.OfType<GroupItem>().Count();
        int collections = items.OfType<CollectionItem>().Count() + items.OfType<GroupItem>().Sum(g => g.Collections.Count);
        var importer = new ItemImporter(document, Limits, groups, collections, fonts);
        importer.ImportItems(null, 0, 100);
        Console.WriteLine("import: " + importer.ValidateRlt);
        // Only a Passed result adds anything; any other category returns an empty list, so the
        // caller's AddRange adds nothing.
        if (importer.ValidateRlt != FontConstants.FontCategory.Passed) return new List<BaseItem>();
        foreach (string name in importer.GetNotSupportedFontNames()) Console.WriteLine("not supported: " + name);
        return importer.GetImportedItems();
    }

    private static void Print(FontCatalog catalog, List<BaseFont> fonts, List<BaseItem> items)
    {
        foreach (BaseFont font in fonts)
        {
            if (font is DuplicateFont duplicate)
            {
                Console.WriteLine("duplicate {0} {1} {2}", duplicate.IsActive ? "on " : "off", duplicate.Family, duplicate.PSName);
                for (int i = 0; i < duplicate.Fonts.Count; i++)
                {
                    // The star marks the selected copy, and i is the index that the select command
                    // takes.
                    Console.Write("  {0}{1} ", i, duplicate.Fonts[i] == duplicate.SelectedFont ? "*" : " ");
                    PrintFont(duplicate.Fonts[i]);
                }
            }
            else PrintFont((SingleFont)font);
        }
        foreach (string path in catalog.GetUnknownFormatFilePaths()) Console.WriteLine("unknown format: " + path);
        Console.WriteLine("product font found: " + catalog.HasProductKeyMatch());
        foreach (BaseItem item in items)
        {
            if (item is CollectionItem collection) PrintCollection("collection", collection);
            else
            {
                Console.WriteLine("group " + item.Name);
                foreach (CollectionItem member in ((GroupItem)item).Collections) PrintCollection("  collection", member);
            }
        }
    }

    private static void PrintFont(SingleFont font)
    {
        Console.WriteLine("{0} {1} {2} | {3} | {4} | {5} | {6}", font.Kind, font.IsActive ? "on " : "off", font.Family, font.PSName, font.FullName, font.MetaData.MPTableInfo.LabelMakers, font.FilePath);
    }

    private static void PrintCollection(string label, CollectionItem collection)
    {
        Console.WriteLine("{0} {1}: {2}", label, collection.Name, string.Join(", ", collection.Fonts.Select(f => f.PSName + (f.IsActive ? "" : " (off)"))));
    }

    /// <summary>
    /// InstallUtil's part: an InstallContext holding the parameters, then the after-install or
    /// after-uninstall event with a state dictionary. Mono's Installer raises neither event.
    /// </summary>
    private static void RunInstaller(string action, string[] parameters)
    {
        // InstallContext reads "name=value" parameters into Context.Parameters, so "desktop=true"
        // can be read as Parameters["desktop"]; null gives no log file path.
        var installer = new AppInstaller { Context = new InstallContext(null, parameters) };
        string method = action == "install" ? "OnAfterInstall" : "OnAfterUninstall";
        // The two methods are protected on Installer, hence the reflection. Invoke on a virtual
        // method reaches AppInstaller's override, and the empty Hashtable serves as the saved
        // state.
        typeof(Installer).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(installer, new object[] { new Hashtable() });
        Console.WriteLine(action + " done");
    }
}
